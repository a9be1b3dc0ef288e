/*
 * Identifies an arc dimension entity by reporting EntityType.DimensionArc as its type.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CADDimensionArc : CADDimension
    {
        public override EntityType EntType
        {
            get { return EntityType.DimensionArc; }
        }
    }
}
