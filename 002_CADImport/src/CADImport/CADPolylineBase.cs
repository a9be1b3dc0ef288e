/*
 * Holds a curve as a list of world-coordinate points and rebuilds it on Loaded, then calls
 * ApplyBox. The rebuild clears the points for a derived class to refill, raises them with
 * DoElevation, and then derives the drawing points in pointsDotted. Those drawing points are a
 * plain copy of the curve for solid line types, or pairs of dash ends for dashed ones. The
 * bounding box takes each curve point, plus its copy raised along the normal when the entity has a
 * height. Bit 1 of flags marks a closed curve and bit 32 a mesh closed in N.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Базовый класс кривых, представленных ломаной (полилинии, окружности, дуги, сплайны)
    /// </summary>
    [Serializable]
    public class CADPolylineBase : CADPenLine
    {
        /// <summary>
        /// Точки кривой в мировых координатах
        /// </summary>
        internal CADCollection<DPoint> pointsPolyLine = new CADCollection<DPoint>();
        internal bool ignoreInvisiblelines;
        internal bool toLoadVariableWidth;
        /// <summary>Флаги заданы при чтении</summary>
        internal bool kindSet;
        internal bool aiv;
        internal bool associatedText;
        internal bool UseSingleArc;
        internal int circleSplitFactor;
        internal int splineSplitFactor;

        /// <summary>
        /// aiq is the curve point list itself, emptyPoint and virtualPlace both refer to the base
        /// point avg, and virtualOrth refers to the extrusion, so writing through any of them
        /// changes those fields.
        /// </summary>
        internal CADCollection<DPoint> aiq => pointsPolyLine;
        internal ref DPoint emptyPoint => ref avg;
        internal ref DPoint virtualPlace => ref avg;
        internal ref DPoint virtualOrth => ref extrusion;

        /// <summary>
        /// PolyPoints, PolyPointsValue and ResultPoints all return the same live collection, so
        /// changes made through any of them change the curve.
        /// </summary>
        public CADCollection<DPoint> PolyPoints
        {
            get { return pointsPolyLine; }
        }

        public CADCollection<DPoint> PolyPointsValue
        {
            get { return pointsPolyLine; }
        }

        public CADCollection<DPoint> ResultPoints
        {
            get { return pointsPolyLine; }
        }

        public bool Closed
        {
            // Uses bit 1 of flags; for example, flags = 33 makes both Closed and IsMeshNClosed
            // true, and setting Closed to false then leaves 32.
            get { return (flags & 1) != 0; }
            set { flags = value ? flags | 1 : flags & ~1; }
        }

        internal bool IsMeshMClosed
        {
            get { return (flags & 1) != 0; }
        }

        internal bool IsMeshNClosed
        {
            get { return (flags & 32) != 0; }
        }

        internal bool IsPolyZThickness
        {
            get { return zThick != 0f; }
        }

        public virtual bool IsPolyFaceMesh
        {
            get { return false; }
        }

        public virtual bool IsPolygonMesh
        {
            get { return false; }
        }

        internal virtual bool ClosedThickNonpolygon
        {
            get { return false; }
        }

        /// <summary>
        /// Строит точки кривой, штрихи и границы
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // A normal that DPoint.Extruded rejects is replaced with the Z axis (0,0,1);
            // base.Loaded has already dropped the cached line pattern, so the dash list uses the
            // current line type and scale.
            SetNormal(DPoint.Extruded(extrusion) ? extrusion : new DPoint(0.0, 0.0, 1.0));
            ApplyBox();
        }

        /// <summary>
        /// Строит кривую для нормали p (p = DPoint.Empty: точки уже построены), поднимает ее и строит штрихи
        /// </summary>
        internal virtual void SetNormal(DPoint p)
        {
            if (p != DPoint.Empty)
                ReloadPolyPoints();
            // Elevation runs before CreateDottedList, so the dashes are cut from the raised
            // points.
            DoElevation(pointsPolyLine);
            if (pointsDotted != null)
                DoElevation(pointsDotted);
            CreateDottedList();
            // After this step pointsDotted is never null, even when the line type is invisible.
            if (pointsDotted == null)
                pointsDotted = new CADCollection<DPoint>();
        }

        /// <summary>
        /// Очищает точки кривой; наследники строят их заново
        /// </summary>
        protected virtual void ReloadPolyPoints()
        {
            CADConst.ResetCollection(ref pointsPolyLine);
            CADConst.ResetCollection(ref pointsDotted);
        }

        /// <summary>
        /// Поднимает точки на уровень объекта (у полилиний)
        /// </summary>
        protected virtual void DoElevation(CADCollection<DPoint> points)
        {
        }

        /// <summary>
        /// Точки для рисования: копия кривой у сплошной линии, штрихи у штриховой
        /// </summary>
        protected virtual void CreateDottedList()
        {
            CADConst.ResetCollection(ref pointsDotted);
            // Solid patterns copy every curve point, an invisible pattern leaves the list empty
            // after the reset so nothing is drawn, and other patterns write pairs of dash ends.
            if (Lines.IsSolid())
                pointsDotted.AddRange(pointsPolyLine);
            else if (!Lines.Invisible)
            {
                Lines.StartCalcDashedScale();
                Lines.StartePoint(pointsPolyLine, pointsDotted, false);
            }
        }

        internal virtual void AdjustParamForWidth(ref double ratio, double d, bool skipAngleSegments)
        {
        }

        internal virtual void BuildTriangleIndexes(DynamicArray<int> faceIndexes)
        {
        }

        /// <summary>
        /// Delegates to the virtual BuildTriangleIndexes, which adds nothing in this class.
        /// </summary>
        internal void aix(DynamicArray<int> faceIndexes)
        {
            BuildTriangleIndexes(faceIndexes);
        }

        /// <summary>
        /// Писатель штрихов полилинии без ширины: смещать нечего
        /// </summary>
        internal void D2D(DPoint point, double position, double angle)
        {
        }

        internal bool IsLocked()
        {
            return LockedLayer;
        }

        /// <summary>
        /// Запоминает коэффициенты разбиения дуг и сплайнов, заданные конвертером
        /// </summary>
        internal void SetSplitFactors(int circleFactor, int splineFactor)
        {
            circleSplitFactor = circleFactor;
            splineSplitFactor = splineFactor;
        }

        /// <summary>
        /// Число отрезков на окружность
        /// </summary>
        internal int CircleParts
        {
            // For example, NumberOfPartsInCircle = 72 gives 72, while 1, 0 or no aia gives 47.
            get { return aia != null && aia.NumberOfPartsInCircle > 1 ? aia.NumberOfPartsInCircle : 47; }
        }

        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            // Each point is passed once, or twice when zThick is nonzero, so four points with
            // zThick = 2 make eight calls; an empty curve reports false.
            foreach (DPoint p in pointsPolyLine)
                ThickPoint(proc, p);
            return pointsPolyLine.Count > 0;
        }

        internal void AddOutlinePoints(List<DPoint> points)
        {
            points.AddRange(pointsPolyLine);
        }

        internal override void CollectOutlinePoints(List<DPoint> points)
        {
            AddOutlinePoints(points);
        }

        public override void Dispose()
        {
            // Curve points are released here, and base.Dispose then releases pointsDotted.
            CADConst.DisposeObject(pointsPolyLine);
            pointsPolyLine = null;
            base.Dispose();
        }
    }
}
