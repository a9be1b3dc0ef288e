/*
 * Trace entity: geometry and behavior come from CADSolid; only the reported entity type differs.
 */
using System;
using System.Collections.Generic;

namespace CADImport
{
    /// <summary>
    /// Полоса (TRACE)
    /// </summary>
    [Serializable]
    public class CADTrace : CADSolid
    {
        public override EntityType EntType
        {
            get { return EntityType.Trace; }
        }
    }
}
