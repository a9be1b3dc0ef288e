/*
 * Pack = 1 places these fields end to end with no padding, so their order and their types fix the
 * exact byte layout the record maps to.
 */
using System.Runtime.InteropServices;

namespace CADImport.DWG
{
    /// <summary>
    /// Запись таблицы VPORT файла R10-R12 после флага и имени
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct VPortRecord
    {
        public CAD2DPoint LowerLeft;
        public CAD2DPoint UpperRight;
        public DPoint ViewTarget;
        public DPoint ViewDirrection;
        public double ViewTwistAngle;
        public double ViewHeight;
        public CAD2DPoint ViewCenter;
        public double ViewAspectRatio;
        public double LensLength;
        public double FrontClip;
        public double BackClip;
        public short ViewMode;
        public short CircleZoomPercent;
    }
}
