using App.Registration;

namespace CADImport.FaceModule
{
    /// <summary>
    /// Связь выбора с таблицей свойств: обертки объектов по их виду, подписи объектов
    /// </summary>
    public static class CADImportFace
    {
        /// <summary>
        /// Показывает объект (null - ничего) в таблице свойств ObjEntity.propGrid
        /// </summary>
        public static void SelectObject(CADEntity entity)
        {
            if (ObjEntity.propGrid != null)
                ObjEntity.propGrid.SelectedObject = entity == null ? null : CreateObjEntity(entity);
        }

        /// <summary>
        /// Показывает группу выбранных объектов в таблице свойств
        /// </summary>
        public static void SelectObjects(ObjEntities entities)
        {
            if (ObjEntity.propGrid != null)
                ObjEntity.propGrid.SelectedObject = entities;
        }

        /// <summary>
        /// Подпись объекта: имя блока или слоя, иначе вид объекта
        /// </summary>
        public static string SetName(CADEntity entity)
        {
            if (entity is CADBlock)
                return ((CADBlock)entity).Name;
            if (entity is CADLayer)
                return ((CADLayer)entity).Name;
            return entity == null ? string.Empty : entity.EntName;
        }

        /// <summary>
        /// Обертка объекта для таблицы свойств по его виду
        /// </summary>
        public static ObjEntity CreateObjEntity(CADEntity entity)
        {
            if (entity is CADLayer) return new LayerProperties((CADLayer)entity);
            if (entity is CADMInsert) return new MInsertEntity((CADMInsert)entity);
            if (entity is CADDimension) return new DimensionEntity((CADDimension)entity);
            if (entity is CADMText) return new MTextProperties((CADMText)entity);
            if (entity is CADInsert) return new InsertEntity((CADInsert)entity);
            if (entity is CADText) return new TextProperties((CADText)entity);
            if (entity is CADSolid) return new SolidProperties((CADSolid)entity);
            if (entity is CADLine && !(entity is CADRay)) return new LineEntity((CADLine)entity);
            if (entity is CADEllipse) return new EllipseEntity((CADEllipse)entity);
            if (entity is CADArc) return new ArcEntity((CADArc)entity);
            if (entity is CADCircle) return new CircleProperties((CADCircle)entity);
            if (entity is CADHelix) return new HelixProperties((CADHelix)entity);
            if (entity is CADImageEnt) return new ImageEntityWrapper((CADImageEnt)entity);
            if (entity is CADMPolygon) return new MPolygonWrapper((CADMPolygon)entity);
            if (entity is CADPolyPolygon) return new PolyPolygonWrapper((CADPolyPolygon)entity);
            if (entity is CADPolyLine) return new PolylineWrapper((CADPolyLine)entity);
            return new ObjEntity(entity);
        }
    }
}
