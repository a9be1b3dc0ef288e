using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADPolylineBase : CADPenLine
    {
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

        protected virtual void DoElevation(CADCollection<DPoint> points)
        {
        }

        protected virtual void CreateDottedList()
        {
        }

        internal virtual void AdjustParamForWidth(ref double ratio, double d, bool skipAngleSegments)
        {
        }

        internal virtual void BuildTriangleIndexes(DynamicArray<int> faceIndexes)
        {
        }

        internal virtual void SetNormal(DPoint p)
        {
        }

        protected virtual void ReloadPolyPoints()
        {
        }
    }
}
