using System;

namespace CADImport
{
    /// <summary>
    /// Точка пересечения линии штриховки с границей и ее параметр на линии
    /// </summary>
    [Serializable]
    public struct CAD2DPoint_pf
    {
        public CAD2DPoint pt;
        public double f;

        public CAD2DPoint_pf(CAD2DPoint pt, double f)
        {
            this.pt = pt;
            this.f = f;
        }
    }
}
