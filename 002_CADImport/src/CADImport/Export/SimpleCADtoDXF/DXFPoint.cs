/*
 * Mutable three-dimensional float point for DXF output; Clone returns a new DXFPoint built by the
 * copy constructor, so edits to the copy leave the source alone.
 */
using System;

namespace CADImport.Export.SimpleCADtoDXF
{
    //We don't need to use a struct cause it can't be sub-typed.
    public class DXFPoint : Object, ICloneable
    {
        public float X;
        public float Y;
        public float Z;

        public DXFPoint()
        {
        }

        public DXFPoint(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies all three coordinates from dxfP, which must not be null.
        /// </summary>
        public DXFPoint(DXFPoint dxfP)
        {
            X = dxfP.X;
            Y = dxfP.Y;
            Z = dxfP.Z;
        }

        #region ICloneable Members

        public Object Clone()
        {
            return new DXFPoint(this);
        }

        #endregion
    }
}
