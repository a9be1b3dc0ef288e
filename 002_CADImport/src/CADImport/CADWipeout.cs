/*
 * Wipeout entity that also serves as the base for raster images: a pixel rectangle placed by an
 * insertion point and per-pixel U and V vectors. TransPoint maps pixel coordinates to drawing
 * coordinates, and the corners, size accessors and BoundaryPoints all go through it. ApplyBox, run
 * from Loaded, expands a fresh rectangle over BoundaryPoints and stores it as the bounds that Box
 * returns.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Маскировка (WIPEOUT) и база растровых изображений: точка вставки, векторы пикселя U и V,
    /// размер в пикселях и граница подрезки (в пикселях)
    /// </summary>
    [Serializable]
    public class CADWipeout : CADPlotEntity
    {
        internal DPoint FPoint;
        /// <summary>
        /// One drawing unit per pixel along X by default, so Size.X pixels span Size.X units.
        /// </summary>
        internal DPoint FUVector = new DPoint(1.0, 0.0, 0.0);
        internal DPoint FVVector = new DPoint(0.0, 1.0, 0.0);
        internal DPoint FSize;
        internal double FRotation;
        /// <summary>
        /// Cache returned by Box; it starts invalid and is refilled by ApplyBox.
        /// </summary>
        internal DRect FBoundBox = DRect.BadRect;
        /// <summary>
        /// Clip boundary in pixel coordinates, not drawing units.
        /// </summary>
        internal CADCollection<DPoint> clipPoints = new CADCollection<DPoint>();
        internal byte clippingBoundaryType;
        internal bool isUseClipping;
        /// <summary>Индекс маркера, которым изменяется объект</summary>
        internal int markerIndex = -1;
        /// <summary>1 - показывать, 2 - показывать неприкрепленным к видовому экрану, 4 - подрезать, 8 - прозрачность</summary>
        internal int adJustment = 1;

        internal virtual bool IsLinear
        {
            get { return true; }
        }

        public DPoint Point
        {
            get { return FPoint; }
            set { FPoint = value; }
        }

        public DPoint UVector
        {
            get { return FUVector; }
            set { FUVector = value; }
        }

        public DPoint VVector
        {
            get { return FVVector; }
            set { FVVector = value; }
        }

        /// <summary>
        /// Размер в пикселях (X - по U, Y - по V)
        /// </summary>
        public DPoint Size
        {
            get { return FSize; }
            set { FSize = value; }
        }

        public DPoint Point1
        {
            // Far end of the U edge; Point2 is the far end of the V edge and Point3 the corner
            // opposite the insertion point.
            get { return TransPoint(FSize.X, 0.0); }
        }

        public DPoint Point2
        {
            get { return TransPoint(0.0, FSize.Y); }
        }

        public DPoint Point3
        {
            get { return TransPoint(FSize.X, FSize.Y); }
        }

        /// <summary>
        /// Ширина в единицах чертежа
        /// </summary>
        public double Width
        {
            get { return FSize.X * FUVector.Length; }
            // Scales U to the new width and keeps its direction. Example: 100 pixels with U length
            // 0.5 give width 50, and setting 100 doubles U. Nothing changes when the current width
            // is 0.
            set { double w = Width; if (w != 0.0) FUVector = FUVector * (value / w); }
        }

        /// <summary>
        /// Высота в единицах чертежа
        /// </summary>
        public double Height
        {
            get { return FSize.Y * FVVector.Length; }
            // Same scaling for V; a zero height is left as is.
            set { double h = Height; if (h != 0.0) FVVector = FVVector * (value / h); }
        }

        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// 1 - прямоугольная граница (два угла), 2 - многоугольная
        /// </summary>
        public byte ClippingBoundaryType
        {
            get { return clippingBoundaryType; }
            set { clippingBoundaryType = value; }
        }

        public bool IsUseClipping
        {
            get { return isUseClipping; }
            set { isUseClipping = value; }
        }

        public CADCollection<DPoint> ClipPoints
        {
            get { return clipPoints; }
        }

        /// <summary>
        /// Многоугольная граница, которую нужно замкнуть
        /// </summary>
        public bool Closed
        {
            // Example: four clip points whose last repeats the first are not reported as needing
            // closure.
            get { return clippingBoundaryType == 2 && clipPoints.Count > 2 && CADConst.PointsDiffer(clipPoints[0], clipPoints[clipPoints.Last]); }
        }

        public override DRect Box
        {
            get { return FBoundBox; }
        }

        /// <summary>
        /// Точка изображения (x, y - в пикселях) в координатах чертежа
        /// </summary>
        internal DPoint TransPoint(double x, double y)
        {
            // Example: point (1, 2), U (0.5, 0), V (0, 0.5) and pixel (10, 4) map to (6, 4).
            return FPoint + FUVector * x + FVVector * y;
        }

        /// <summary>
        /// Добавляет точку границы подрезки (в пикселях)
        /// </summary>
        public void AddPoint(double x, double y)
        {
            clipPoints.Add(new DPoint(x, y, 0.0));
        }

        /// <summary>
        /// Граница подрезки в координатах чертежа (углы изображения, если подрезки нет)
        /// </summary>
        internal List<DPoint> BoundaryPoints()
        {
            List<DPoint> res = new List<DPoint>();
            // Clipping applies only when enabled with at least two points. Otherwise the image
            // corners are added as insertion point, Point1, Point3, Point2, walking around the
            // rectangle.
            if (isUseClipping && clipPoints.Count > 1)
            {
                // Type 1 treats the first two points as opposite corners; any other type is used
                // as a polygon.
                if (clippingBoundaryType == 1)
                {
                    DPoint a = clipPoints[0], b = clipPoints[1];
                    // Each pixel coordinate is shifted by 0.5 before mapping. Example: corners (0,
                    // 0) and (9, 9) with unit vectors at the origin give (0.5, 0.5), (9.5, 0.5),
                    // (9.5, 9.5), (0.5, 9.5).
                    res.Add(TransPoint(a.X + 0.5, a.Y + 0.5));
                    res.Add(TransPoint(b.X + 0.5, a.Y + 0.5));
                    res.Add(TransPoint(b.X + 0.5, b.Y + 0.5));
                    res.Add(TransPoint(a.X + 0.5, b.Y + 0.5));
                }
                else
                    foreach (DPoint p in clipPoints)
                        res.Add(TransPoint(p.X + 0.5, p.Y + 0.5));
            }
            else
                res.AddRange(new DPoint[] { FPoint, Point1, Point3, Point2 });
            return res;
        }

        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            ApplyBox();
        }

        public override void ApplyBox()
        {
            // Reset to an invalid rectangle so bounds from an earlier position do not survive.
            FBoundBox = DRect.BadRect;
            GetBoxPoints(delegate (DPoint p) { FBoundBox.Expand(p); }, true);
            box = FBoundBox;
        }

        /// <summary>
        /// Ignores full and always reports success after visiting each boundary point.
        /// </summary>
        public override bool GetBoxPoints(FPointProc proc, bool full)
        {
            foreach (DPoint p in BoundaryPoints())
                proc(p);
            return true;
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADWipeout src = source as CADWipeout;
            if (src != null)
            {
                FPoint = src.FPoint;
                FUVector = src.FUVector;
                FVVector = src.FVVector;
                FSize = src.FSize;
                // Clip points go into a new collection object. Bounds are not recomputed here, so
                // Box shows the copied data only after ApplyBox or Loaded runs.
                clipPoints = new CADCollection<DPoint>(src.clipPoints);
                clippingBoundaryType = src.clippingBoundaryType;
                isUseClipping = src.isUseClipping;
                adJustment = src.adJustment;
            }
        }
    }
}
