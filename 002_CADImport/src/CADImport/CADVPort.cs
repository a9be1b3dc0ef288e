/*
 * Viewport table record storing a named model-space view: center, height, aspect ratio, direction,
 * target, twist and its own user coordinate system. Properties read and write the fields directly.
 * GetViewTwistMatrix builds a matrix from the view direction and the twist angle.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Запись таблицы VPORT (вид пространства модели)
    /// </summary>
    [Serializable]
    public class CADVPort : CADEntity
    {
        /// <summary>
        /// Circle zoom defaults to 100 percent.
        /// </summary>
        internal int aur = 100;
        internal string aus = string.Empty;
        internal double aut = 1.0;
        internal DPoint auu;
        /// <summary>
        /// Default view direction is +Z.
        /// </summary>
        internal DPoint auv = new DPoint(0.0, 0.0, 1.0);
        /// <summary>
        /// View height, like the aspect ratio, defaults to 1.
        /// </summary>
        internal double auw = 1.0;
        internal DPoint aux;
        internal float auy;
        internal DPoint auz;
        /// <summary>
        /// ava backs UCSYDir and avb backs UCSXDir, defaulting to world Y and world X.
        /// </summary>
        internal DPoint ava = new DPoint(0.0, 1.0, 0.0);
        internal DPoint avb = new DPoint(1.0, 0.0, 0.0);
        internal bool avc;

        public string Name
        {
            get { return aus; }
            set { aus = value; }
        }

        /// <summary>
        /// The view name doubles as the key.
        /// </summary>
        internal override string KeyName
        {
            get { return aus; }
        }

        public int CircleZoomPercent
        {
            get { return aur; }
            set { aur = value; }
        }

        public double ViewAspectRatio
        {
            get { return aut; }
            set { aut = value; }
        }

        public DPoint ViewCenterPoint
        {
            get { return auu; }
            set { auu = value; }
        }

        public DPoint ViewDirection
        {
            get { return auv; }
            set { auv = value; }
        }

        public double ViewHeight
        {
            get { return auw; }
            set { auw = value; }
        }

        public DPoint ViewTarget
        {
            get { return aux; }
            set { aux = value; }
        }

        /// <summary>
        /// Угол поворота вида в градусах
        /// </summary>
        public float ViewTwistAngle
        {
            get { return auy; }
            set { auy = value; }
        }

        public DPoint UCSOrigin
        {
            get { return auz; }
            set { auz = value; }
        }

        public DPoint UCSXDir
        {
            get { return avb; }
            set { avb = value; }
        }

        public DPoint UCSYDir
        {
            get { return ava; }
            set { ava = value; }
        }

        /// <summary>
        /// Вид хранит свою ПСК (UCSVP)
        /// </summary>
        public bool UCSVP
        {
            get { return avc; }
            set { avc = value; }
        }

        public CADMatrix GetViewTwistMatrix()
        {
            // Passes the twist angle as stored, in degrees, together with the view direction.
            return CADExtrusion.GetViewTwistMatrix(auv, auy);
        }
    }
}
