/*
 * Identifies a large radial dimension entity by reporting EntityType.DimensionRadialLarge as its
 * type.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CADDimensionRadialLarge : CADDimension
    {
        public override EntityType EntType
        {
            get { return EntityType.DimensionRadialLarge; }
        }
    }
}
