using System;
using System.Collections.Generic;

namespace CADImport
{
    [Serializable]
    public class CADCircle : CADPolylineBase
    {
        internal virtual void UpdateParams()
        {
        }

        internal virtual DPoint[] GetVisiblePoints()
        {
            return null;
        }

        internal virtual void AddEllipseMarkers(CADCollection<CADImport.Professional.Marker> markers)
        {
        }

        internal virtual DPoint[] GetEllipseKeyPoints()
        {
            return null;
        }
    }
}
