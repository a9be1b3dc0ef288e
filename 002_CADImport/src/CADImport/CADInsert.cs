using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADInsert : CADCustomVertex
    {
        internal delegate void LoopComplete(CADConverter converter);

        protected virtual DPoint GetBlockOffset()
        {
            return DPoint.Empty;
        }

        internal virtual bool IsDimension
        {
            get { return false; }
        }

        internal virtual bool Child
        {
            get { return false; }
            set { }
        }

        internal virtual bool HasMoreCells(int count)
        {
            return false;
        }

        internal virtual bool IsSmallCell(System.Drawing.Rectangle viewRect, System.Drawing.Rectangle procRect)
        {
            return false;
        }

        internal new virtual object ProcessEntity(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc)
        {
            return null;
        }

        internal virtual object ExplodeArray(CADConverter converter, CADEntityProc proc, CADEntityProc finishProc, LoopComplete internalDo)
        {
            return null;
        }

        internal virtual void LoadFrom(CADConverter converter)
        {
        }
    }
}
