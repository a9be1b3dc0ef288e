using System;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

using CADImport.Professional;
using CADImport.FaceModule;

namespace CADImport
{
    [Serializable]
    /// <summary>
    /// Raster image entity.
    /// <para>ImageEntity is a rectangle image placed at <see cref="CADEntity.Point">Entity.Point</see> and sized by the <see cref="CADEntity.Size">Size</see> property.</para>
    /// </summary>
    public class CADImageEnt : CADWipeout
    {
        internal Image loadedImage;
        internal CADImageDef imageDefinition;
        internal bool monoChromeFlag;
        internal byte extraFlags;
        internal int displayColor = 13369376;

        public byte FlagsEx
        {
            get { return extraFlags; }
            set { extraFlags = value; }
        }

        #region Quick access properties
        
        /// <summary>
        /// Gets the corner of the image at the end of the U direction.
        /// Setting the property assigns the U vector.
        /// </summary>
        public new DPoint Point1
        {
            get { return TransPoint(Size.X, 0); }
            set { UVector = value; }
        }
        /// <summary>
        /// Gets the corner of the image at the end of the V direction.
        /// Setting the property assigns the V vector.
        /// </summary>
        public new DPoint Point2
        {
            get { return TransPoint(0, Size.Y); }
            set { VVector = value; }
        }
        /// <summary>
        /// Gets the corner of the image opposite to the insertion point.
        /// Setting the property assigns the size.
        /// </summary>
        public new DPoint Point3
        {
            get { return TransPoint(Size.X, Size.Y); }
            set { Size = value; }
        }
        #endregion

        internal override bool IsLinear
        {
            get { return false; }
        }

        public CADImageEnt()
        {
            FTransparentColor = Color.White;
            adJustment = 3;
        }

        #region Properties
        /// <summary>
        /// Gets the raster image.
        /// </summary>
        /// <value>The picture of image.</value>
        public Image Picture
        {
            get { return loadedImage; }
        }
        /// <summary>
        /// Gets or sets the definition of image entity.
        /// </summary>
        public CADImageDef ImageDef
        {
            get { return imageDefinition; }
            set { SetImageDef(value); }
        }
        /// <summary>
        /// Returns true when there is no definition or when the held picture is a different object
        /// from the definition's Picture. This is a reference comparison, not a pixel comparison.
        /// </summary>
        bool CheckNewImage()
        {
            bool result = imageDefinition == null;
            if (!result)
                result = loadedImage != imageDefinition.Picture;
            return result;
        }
        /// <summary>
        /// The held picture is disposed only when CheckNewImage reports it is not the current
        /// definition's Picture. After the new definition is stored, a clone of its Picture is
        /// taken, so this entity never shares the definition's Image object. If the definition is
        /// null or has no picture, nothing new is loaded.
        /// </summary>
        void SetImageDef(CADImageDef value)
        {
            if (loadedImage != null)
            {
                if (CheckNewImage())
                {
                    CADConst.DisposeObject(loadedImage);
                    loadedImage = null;
                }
            }
            imageDefinition = value;
            if (imageDefinition != null)
                if (imageDefinition.Picture != null)
                {
                    loadedImage = (Image)imageDefinition.Picture.Clone();
                    OnImageChanged();
                }
        }
        /// <summary>
        /// Gets the type of the entity. 
        /// </summary>
        /// <value>EntityType.ImageEnt for CADImageEnt class.</value>
        public override EntityType EntType { get { return EntityType.ImageEnt; } }

        /// <summary>
        /// Положение изображения (то же, что Point): сдвигается при повороте растра HPGL
        /// </summary>
        internal DPoint Offset
        {
            get { return FPoint; }
            set { FPoint = value; }
        }

        public double Rotate
        {
            get { return FRotation; }
            // U and V are turned by the difference from the stored rotation, not by the new value,
            // so the vectors track the absolute angle. Going from 30 to 45 turns them by 15, and
            // then FRotation becomes 45.
            set
            {
                double FD = value - FRotation;
                UVector = UVector.Rotate(FD);
                VVector = VVector.Rotate(FD);
                FRotation = value;
            }
        }
        public bool IsMonoChrome
        {
            get { return monoChromeFlag; }
            set { monoChromeFlag = value; }
        }
        #endregion
        public override string EntName
        {
            // When a picture is loaded, its pixel size is appended to the base name, for example
            // the base name followed by "640 x 480".
            get
            {
                var result = base.EntName;
                if (loadedImage != null)
                    result = string.Format("{0} {1} x {2}", result, loadedImage.Width, loadedImage.Height);
                return result;
            }
        }
        /// <summary>
        /// Adds Src to Dst one component at a time. Dst is passed by ref, so the caller's variable
        /// changes.
        /// </summary>
        public void AddPt(DPoint Src, ref DPoint Dst)
        {
            Dst.X = Dst.X + Src.X;
            Dst.Y = Dst.Y + Src.Y;
            Dst.Z = Dst.Z + Src.Z;
        }
        protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
        {
            // This branch is taken when CADConst.bnx(Point, Point3) is false. It returns false
            // without changing anything if CADConst.bnx(pts[0], pts[1]) holds.
            if (!CADConst.bnx(Point, Point3))
            {
                if (CADConst.bnx(pts[0], pts[1])) { return false; }
                // If the first point moved, only the insertion point changes. Otherwise the
                // insertion point is rebuilt from pts[3].X and pts[2].Y, and Point1 is set, which
                // assigns UVector.
                if (FPoint != pts[0]) FPoint = pts[0];
                else
                {
                    FPoint = new DPoint(pts[3].X, pts[2].Y, pts[0].Z);
                    if (Point1 != pts[1]) Point1 = pts[1];
                    else Point1 = new DPoint(pts[2].X, pts[3].Y, pts[1].Z);
                }
            }
            else
            {
                // The corners are ordered so that markerIndex picks the corner matching the marker
                // with the same index in AddMarkers. W and H are the drag offsets from that
                // corner.
                DPoint[] FP = new DPoint[] { Point3, Point, Point2, Point1 };

                double W = pts[markerIndex].X - FP[markerIndex].X;
                double H = pts[markerIndex].Y - FP[markerIndex].Y;
                // Scales one offset so the change keeps the picture's aspect ratio. For a 200 x
                // 100 picture dragged by W = 10 and H = 10, FF = |100*10/(200*10)| = 0.5, so H
                // becomes 5, giving 10 x 5, which is the same 2:1 ratio.
                if (CADConst.respectImageentRatio)
                {
                    double FF = Math.Abs(Picture.Height * W / (Picture.Width * H));
                    if (FF > 1)
                        W /= FF;
                    else
                        H *= FF;
                }

                switch (markerIndex)
                {
                    case 0:
                        // With the ratio kept, a negative W or H makes both negative, so width and
                        // height grow or shrink together.
                        if (CADConst.respectImageentRatio)
                        {
                            if (W < 0 || H < 0)
                            {
                                W = Math.Abs(W) * -1;
                                H = Math.Abs(H) * -1;
                            }
                        }
                        Size = new DPoint(Size.X + W, Size.Y + H, Size.Z);
                        break;
                    case 1:
                        if (CADConst.respectImageentRatio)
                        {
                            if (W > 0 || H > 0)
                            {
                                W = Math.Abs(W);
                                H = Math.Abs(H);
                            }
                        }
                        // The insertion point moves by the drag and Size shrinks by the same
                        // amount, so the opposite corner stays in place.
                        Point = Point + new DPoint(W, H, 0);
                        Size = new DPoint(Size.X - W, Size.Y - H, Size.Z);
                        break;
                    case 2:
                        if (CADConst.respectImageentRatio)
                        {
                            if (W > 0 || H < 0)
                            {
                                W = Math.Abs(W);
                                H = Math.Abs(H) * -1;
                            }
                        }
                        // Only X of the insertion point moves: width shrinks by W while height
                        // grows by H.
                        Point = Point + new DPoint(W, 0, 0);
                        Size = new DPoint(Size.X - W, Size.Y + H, Size.Z);
                        break;
                    case 3:
                        if (CADConst.respectImageentRatio)
                        {
                            if (W < 0 || H > 0)
                            {
                                W = Math.Abs(W) * -1;
                                H = Math.Abs(H);
                            }
                        }
                        // Only Y of the insertion point moves: width grows by W while height
                        // shrinks by H.
                        Point = Point + new DPoint(0, H, 0);
                        Size = new DPoint(Size.X + W, Size.Y - H, Size.Z);
                        break;
                }
                // After the resize the entity is passed to conv.Loads, and markerIndex is set back
                // to -1.
                conv.Loads(this);
                markerIndex = -1;
            }

            return true;
        }

        protected override bool ChangeEntityExt(double dx, double dy, double dz, CADConverter conv)
        {
            // A plain translation; Size, U and V are left as they are.
            Point = new DPoint(Point.X + dx, Point.Y + dy, Point.Z + dz);
            return true;
        }
        public override void DrawEntityTrace(int dx, int dy, CADImage img,  Control control)
        {
            // Point and Point1 are converted to screen coordinates and shifted by the pixel
            // offsets dx and dy before the XOR rectangle is drawn between them.
            var PT = img.CAD2DPainter.GetPoint(Point);
            var PT2 = img.CAD2DPainter.GetPoint(Point1);
            PenXorDrawing.DrawXORRectangle(PT.X + dx, PT.Y + dy, PT2.X + dx, PT2.Y + dy, false, true, control, false);

        }

        public bool Transparency
        {
            get { return FTransparency; }
            set { FTransparency = value; }
        }
        bool FTransparency;

        public Color TransparentColor
        {
            get { return FTransparentColor; }
            set { FTransparentColor = value; }
        }
        Color FTransparentColor;


        internal override void AddMarkers(CADCollection<Marker> lst)
        {
            // Nothing is added when markers are 3D or the list is null.
            if (CADImage.Is3DMarkers()) { return; }
            if (lst == null)
            {
                return;
            }
            DRect R;
            // The rectangle runs from Point to Point1, or from Point3 to Point when
            // CADConst.bnx(Point, Point3) holds. Markers are laid out from its left/top corner.
            if (!CADConst.bnx(Point, Point3))
                R = new DRect(Point.X, Point.Y, Point1.X, Point1.Y);
            else
                R = new DRect(Point3.X, Point3.Y, Point.X, Point.Y);
            // The indices 0 to 3 are the markerIndex values that ChangeEntityExt reads. The first
            // two markers take z from R.z1, and the other two use 0.
            lst.Add(new Marker(this, 10, 0, new DPoint(R.left, R.top, R.z1)));
            lst.Add(new Marker(this, 10, 1, new DPoint(R.left + R.Width, R.top - R.Height, R.z1)));
            lst.Add(new Marker(this, 10, 2, new DPoint(R.left + R.Width, R.top, 0)));
            lst.Add(new Marker(this, 10, 3, new DPoint(R.left, R.top - R.Height, 0)));
        }

        public override void Loaded(CADConverter AConverter)
        {
            // The cached bitmap is released before the base class handles loading.
            if (FBitmap != null)
            {
                FBitmap.Dispose();
                FBitmap = null;
            }
            base.Loaded(AConverter);
        }

        private Bitmap FBitmap;

        internal void OnImageChanged()
        {
        }

        public void SetImage(Image image)
        {
            // If the held picture is the definition's own Picture, the reference is only dropped,
            // not disposed, so the definition keeps a valid image. A clone of the argument is
            // stored, so the caller keeps its own object.
            if (!CheckNewImage())
                loadedImage = null;
            loadedImage = (Image)image.Clone();
            OnImageChanged();
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADImageEnt)
            {
                CADImageEnt W = source as CADImageEnt;

                if (FBitmap != null)
                {
                    FBitmap.Dispose();
                    FBitmap = null;
                }
                imageDefinition = W.ImageDef;
                FRotation = W.FRotation;
                FlagsEx = W.FlagsEx;
                FTransparency = W.FTransparency;
                FTransparentColor = W.FTransparentColor;
                // If the source holds its own picture rather than its definition's, that picture
                // is cloned and the definition is cleared. Otherwise the ImageDef setter clones
                // the definition's picture through SetImageDef.
                if (W.CheckNewImage())
                {
                    imageDefinition = null;
                    loadedImage = W.Picture != null ? (Image)W.Picture.Clone() : null;
                }
                else
                    ImageDef = W.imageDefinition;
            }
        }

        public override void ApplyBox()
        {
            base.ApplyBox();
            // After the base box is applied, each of the four corners is passed to CADConst.bnx
            // together with FBoundBox.
            CADConst.bnx(ref FBoundBox, Point);
            CADConst.bnx(ref FBoundBox, Point1);
            CADConst.bnx(ref FBoundBox, Point2);
            CADConst.bnx(ref FBoundBox, Point3);
        }

        public override bool GetBoxPoints(FPointProc func, bool full)
        {
            // Always passes false for full, whatever the caller asked for.
            return base.GetBoxPoints(func, false);
        }


        internal override void AddGripPoints(List<DPoint> lst)
        {
            // Uses the stored FPoint directly, followed by the three derived corners.
            lst.Add(FPoint);
            lst.Add(Point1);
            lst.Add(Point2);
            lst.Add(Point3);
        }

        internal override void AddBoundaryPoints(List<DPoint> lst)
        {
            // The eight points form four edge pairs, Point to Point1, Point1 to Point3, Point3 to
            // Point2 and Point2 to Point, which close the outline.
            lst.Add(Point);
            lst.Add(Point1);
            lst.Add(Point1);
            lst.Add(Point3);
            lst.Add(Point3);
            lst.Add(Point2);
            lst.Add(Point2);
            lst.Add(Point);
        }

        public override void Dispose()
        {
            CADConst.DisposeObject(loadedImage);
            // The definition is disposed along with the picture, so an ImageDef assigned to this
            // entity must not be used after Dispose.
            CADConst.DisposeObject(imageDefinition);
            loadedImage = null;
            imageDefinition = null;
            base.Dispose();
        }

    }
}
