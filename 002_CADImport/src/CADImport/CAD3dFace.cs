using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Трехмерная грань (Flags: биты 1, 2, 4, 8 - невидимые ребра)
    /// </summary>
    [Serializable]
    public class CAD3dFace : CADSolid
    {
        public override EntityType EntType
        {
            get { return EntityType._3DFace; }
        }

        /// <summary>
        /// Углы в порядке 0-1-2-3
        /// </summary>
        internal override DPoint[] Corners()
        {
            DPoint[] res = base.Corners();
            CADConst.Swap(ref res[2], ref res[3]);
            return res;
        }
    }
}
