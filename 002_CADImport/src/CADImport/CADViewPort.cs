/*
 * Paper-space viewport entity: a rectangle on a layout sheet that shows part of model space. It
 * stores the sheet rectangle by center, width and height, the model-space center and height, and
 * the view direction, target and twist. It also keeps the clip planes and frozen layer handles. A
 * clipping boundary entity can be set directly or resolved from ClippingBoundaryHandle through
 * awp, and Loaded turns the sheet rectangle into the entity's bounds.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Видовой экран листа (VIEWPORT): окно в пространство модели
    /// </summary>
    [Serializable]
    public class CADViewPort : CADPlotEntity
    {
        internal DPoint PSpaceCenter;
        internal double PSpaceWidth;
        internal double PSpaceHeight;
        internal DPoint MSpaceCenter;
        internal double MSpaceHeight;
        /// <summary>
        /// Default view direction is +Z.
        /// </summary>
        internal DPoint ViewDirection = new DPoint(0.0, 0.0, 1.0);
        internal DPoint ViewTarget;
        internal float ViewTwistAngle;
        internal float FrontClipPlane;
        internal float BackClipPlane;
        internal ulong ClippingBoundaryHandle;
        internal List<ulong> FrozenLayers = new List<ulong>();
        /// <summary>Состояние (DXF 68)</summary>
        internal int awg;
        /// <summary>Номер видового экрана (DXF 69)</summary>
        internal int awh;
        /// <summary>Имя приложения текущих расширенных данных</summary>
        internal string awm;
        internal CADEntity clippingBoundary;

        /// <summary>
        /// Флаги видового экрана (DXF 90)
        /// </summary>
        public int Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// Объект, ограничивающий видовой экран (если задан)
        /// </summary>
        public CADEntity ClippingBoundary
        {
            get { return clippingBoundary; }
        }

        internal void SetBoundary(CADEntity boundary)
        {
            clippingBoundary = boundary;
        }

        /// <summary>
        /// Находит ограничивающий объект по ClippingBoundaryHandle среди объектов entities
        /// </summary>
        internal void awp(CADEntityCollection entities)
        {
            // A handle with no matching entity leaves any earlier boundary in place.
            CADEntity boundary = entities[ClippingBoundaryHandle];
            if (boundary != null)
                SetBoundary(boundary);
        }

        internal void AddCenterComponent(DPoint delta)
        {
            MSpaceCenter += delta;
        }

        /// <summary>
        /// Границы - прямоугольник видового экрана на листе
        /// </summary>
        public override void Loaded(CADConverter converter)
        {
            base.Loaded(converter);
            // Example: center (10, 5), width 4 and height 2 give corners (8, 6) and (12, 4), the
            // top-left and bottom-right of the sheet rectangle.
            box = new DRect(PSpaceCenter.X - PSpaceWidth / 2, PSpaceCenter.Y + PSpaceHeight / 2, PSpaceCenter.X + PSpaceWidth / 2, PSpaceCenter.Y - PSpaceHeight / 2);
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADViewPort vp = source as CADViewPort;
            if (vp == null)
                return;
            PSpaceCenter = vp.PSpaceCenter;
            PSpaceWidth = vp.PSpaceWidth;
            PSpaceHeight = vp.PSpaceHeight;
            MSpaceCenter = vp.MSpaceCenter;
            MSpaceHeight = vp.MSpaceHeight;
            ViewDirection = vp.ViewDirection;
            ViewTarget = vp.ViewTarget;
            ViewTwistAngle = vp.ViewTwistAngle;
            FrontClipPlane = vp.FrontClipPlane;
            BackClipPlane = vp.BackClipPlane;
            // Frozen layers go into a new list, so changing one viewport's list leaves the
            // source's unchanged.
            FrozenLayers = new List<ulong>(vp.FrozenLayers);
            // The boundary entity itself is shared, not copied.
            clippingBoundary = vp.clippingBoundary;
        }
    }
}
