/*
 * Reports the LWPolyline entity type and inherits everything else from CADPolyLine unchanged.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Облегченная полилиния (LWPOLYLINE)
    /// </summary>
    [Serializable]
    public class CADLWPolyLine : CADPolyLine
    {
        public override EntityType EntType
        {
            get { return EntityType.LWPolyline; }
        }
    }
}
