using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADCustomVertex : CADPlotEntity
    {
        internal DPoint ajw;
        internal DPoint extrusion = new DPoint(0.0, 0.0, 1.0);

        public virtual DPoint Point
        {
            get { return ajw; }
            set { ajw = value; }
        }

        public DPoint Extrusion
        {
            get { return extrusion; }
            set { extrusion = value; }
        }
    }
}
