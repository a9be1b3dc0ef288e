using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Базовый класс линейных объектов: точка привязки, нормаль, высота, тип линии
    /// </summary>
    [Serializable]
    public class CADPenLine : CADPlotEntity
    {
        internal DPoint avg;
        internal DPoint extrusion = new DPoint(0.0, 0.0, 1.0);
        internal float zThick;
        internal float width;
        [NonSerialized]
        internal SGLines lines;
        /// <summary>
        /// Точки для рисования: ломаная у сплошной линии, пары концов штрихов у штриховой
        /// </summary>
        internal CADCollection<DPoint> pointsDotted;

        internal ref DPoint BasePoint => ref avg;

        public DPoint Point
        {
            get { return avg; }
            set { avg = value; }
        }

        /// <summary>
        /// Нормаль (направление выдавливания) объекта
        /// </summary>
        public DPoint Extrusion
        {
            get { return extrusion; }
            set { extrusion = value; }
        }

        /// <summary>
        /// Высота (толщина вдоль нормали)
        /// </summary>
        public float ZThick
        {
            get { return zThick; }
            set { zThick = value; }
        }

        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Шаблон типа линии объекта (с масштабом объекта и чертежа); сплошной, если типа линии нет
        /// </summary>
        public SGLines Lines
        {
            get
            {
                if (lines == null)
                    lines = CreateLines();
                return lines;
            }
        }

        public CADCollection<DPoint> DottedSingPoints
        {
            get { return pointsDotted; }
        }

        private SGLines CreateLines()
        {
            CADLineType lt = LineType;
            if (layer != null && (lt == null || string.Equals(lt.Name, CADConst.StrByLayer, StringComparison.OrdinalIgnoreCase)))
                lt = layer.LineType;
            if (lt == null || lt.Lines == null)
                return CADConst.sgLinesObj;
            double k = lineTypeScale;
            if (aia != null && aia.LScale > 0.0)
                k *= aia.LScale;
            return new SGLines(lt.Lines, k);
        }

        /// <summary>
        /// Точка p, поднятая на высоту объекта вдоль нормали
        /// </summary>
        internal DPoint Thick(DPoint p)
        {
            DPoint n = DPoint.Extruded(extrusion) ? extrusion : new DPoint(0.0, 0.0, 1.0);
            return p + n * zThick;
        }

        /// <summary>
        /// Передает точку и, если есть высота, ее поднятую копию
        /// </summary>
        internal void ThickPoint(FPointProc proc, DPoint p)
        {
            proc(p);
            if (zThick != 0f)
                proc(Thick(p));
        }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            lines = null;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADPenLine src = source as CADPenLine;
            if (src != null)
            {
                avg = src.avg;
                extrusion = src.extrusion;
                zThick = src.zThick;
                width = src.width;
            }
        }

        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            avg += new DPoint(dx, dy, dz);
            conv.Loads(this);
            return true;
        }

        public override void Dispose()
        {
            CADConst.DisposeObject(pointsDotted);
            pointsDotted = null;
            base.Dispose();
        }
    }
}
