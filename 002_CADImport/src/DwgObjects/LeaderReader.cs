/*
 * Decodes leader entities into a CADLeader from both the bit stream and extended data.
 * ReadEntityFields fills in the control points, the direction angle and the version-dependent
 * sizes, and ReadData reads the dimension style handle. AddRecord takes arrow type, arrow size and
 * scale, scale factor, text position and annotation block from extended data records.
 * ResolveReferences runs afterwards: it looks up the style and the annotation block by handle and,
 * unless the annotation type is 3, inserts an extra control point shifted along the leader
 * direction by the arrow size.
 */
using CADImport;
using System;
using DwgStreamReader = DwgObjects.DwgReader;

namespace DwgObjects
{
    [Serializable]
    class LeaderReader : EntityObject
    {
        /// <summary>
        /// Annotation type from the stream; a value of 3 skips the control point adjustment in
        /// ResolveReferences.
        /// </summary>
        protected int AnnotationType;

        protected double TextOffset;

        protected double ScaleFactor;

        protected ulong DimStyleHandle;

        protected bool UseHookLine;

        /// <summary>
        /// Handle taken from a 1005 extended data record; zero means none.
        /// </summary>
        protected ulong AnnotationBlockHandle;

        /// <summary>
        /// Vertical text position from extended data; ResolveReferences replaces it with the
        /// style's value only when it is above zero.
        /// </summary>
        protected int TextPosVert;

        private void IterateDPoint(ref CADImport.DPoint ptr, double v, double angle)
        {
            // Turns the distance v into a vector of that length along the given angle and adds its
            // X and Y to ptr; Z stays as it was.
            CADImport.DPoint DPoint = CADImport.DPoint.Rotate(new CADImport.DPoint(v, 0.0, 0.0), angle);
            ptr.X += DPoint.X;
            ptr.Y += DPoint.Y;
        }

        private void IterateKX(bool draft, bool text, double kX, ref CADLeader ldr)
        {
            double num = 0.0;
            // With a zero arrow size there is nothing to shift, so the control points are left
            // alone.
            if (ldr.ArrowSize != 0f)
            {
                // draft, which is the hook line flag, moves the point forward along the leader
                // direction; otherwise it moves backward.
                if (draft)
                {
                    num += 1.0;
                }
                else
                {
                    num -= 1.0;
                }
                if (ldr.Controls.Count > 0)
                {
                    float num2;
                    // An arrow scale of zero is treated as 1.
                    if (ldr.ArrowScale == 0f)
                    {
                        num2 = 1f;
                    }
                    else
                    {
                        num2 = ldr.ArrowScale;
                    }
                    CADImport.DPoint Controls = ldr.Controls[ldr.Controls.Count - 1];
                    this.IterateDPoint(ref Controls, num * ldr.ArrowSize * num2, ldr.Insert.Angle);
                    // Example: a last point of (10, 0), ArrowSize 2.5, ArrowScale 0, draft true
                    // and angle 0 give (12.5, 0), inserted just before the last point, so Controls
                    // grows by one.
                    ldr.Controls.Insert(ldr.Controls.Count - 1, Controls);
                }
            }
        }

        internal override void ResolveReferences(DwgStreamReader reader)
        {
            base.ResolveReferences(reader);
            CADLeader entity = (CADLeader)this.Entity;
            CADImport.CADDimensionStyle cADDimensionStyle = null;
            if (this.DimStyleHandle != 0)
            {
                cADDimensionStyle = reader.ObjByHandle<CADImport.CADDimensionStyle>(this.DimStyleHandle);
                // A style handle that resolves to nothing falls back to the style named STANDARD,
                // which can also be null.
                if (cADDimensionStyle == null)
                {
                    cADDimensionStyle = reader.Converter.DimensionStyleByName("STANDARD");
                }
                if (this.TextPosVert > 0 && cADDimensionStyle != null)
                {
                    this.TextPosVert = (int)cADDimensionStyle.TextPosVert;
                }
            }
            if (this.AnnotationBlockHandle != 0)
            {
                CADImport.CADEntity cADEntity = reader.ObjByHandle<CADImport.CADEntity>(this.AnnotationBlockHandle);
                if (cADEntity is CADBlock)
                {
                    // The arrow type is the block name's index in CADConst.bnd; a name not in the
                    // table gives -1, which the byte cast turns into 255 in an unchecked context.
                    entity.ArrowType = (byte)Array.IndexOf<string>(CADConst.bnd, ((CADBlock)cADEntity).Name);
                    entity.Insert.Block = (CADImport.CADBlock)cADEntity;
                }
            }
            if (this.AnnotationType != 3)
            {
                this.IterateKX(this.UseHookLine, Convert.ToBoolean(this.TextPosVert), this.ScaleFactor, ref entity);
            }
        }

        internal override void ReadEntityFields(DwgStreamReader reader)
        {
            long num;
            double num2;
            DPoint Controls;
            CADLeader entity = (CADLeader)this.Entity;
            // One position is skipped before the annotation type.
            reader.pointer++;
            this.AnnotationType = reader.ReadBS(ref reader.pointer);
            entity.IsSpline = (reader.ReadBS(ref reader.pointer) == 1);
            // The long gives the number of 3D control points that follow.
            for (num = reader.ReadBL(ref reader.pointer); num > 0; num -= 1)
            {
                Controls = reader.Read3D(ref reader.pointer);
                entity.Controls.Add(Controls);
            }
            reader.Read3D(ref reader.pointer);
            entity.Extrusion = reader.Read3D(ref reader.pointer);
            Controls = reader.Read3D(ref reader.pointer);
            // The leader direction vector becomes Insert.Angle in degrees; for example, (0, 1)
            // gives 90.
            entity.Insert.Angle = (float)(Math.Atan2(Controls.Y, Controls.X) * 180 / Math.PI);
            reader.Read3D(ref reader.pointer);

            if (this.Version > ACadVersion.AC1012)
            {
                reader.Read3D(ref reader.pointer);
            }
            if (this.Version < ACadVersion.AC1015)
            {
                num2 = reader.ReadBD(ref reader.pointer);
                // A nonzero ScaleFactor that is already set is kept; the stream value is used only
                // while it is still zero.
                if (this.ScaleFactor == 0.0)
                {
                    this.ScaleFactor = num2;
                }
            }
            // This check uses reader.Version rather than the object's Version; from AC1024 on no
            // text offset is stored, and it is set to 0.
            if (reader.Version < ACadVersion.AC1024)
            {
                reader.ReadBD(ref reader.pointer);
                this.TextOffset = reader.ReadBD(ref reader.pointer);
            }
            else
            {
                this.TextOffset = 0.0;
            }
            this.UseHookLine = (reader.ReadBit(ref reader.pointer) != 0);
            entity.Arrowhead = (reader.ReadBit(ref reader.pointer) != 0);

            if (this.Version < ACadVersion.AC1015)
            {
                reader.ReadBS(ref reader.pointer);
                num2 = reader.ReadBD(ref reader.pointer);
                // The stream arrow size is used only if none is set yet, and ArrowScale is then
                // set to 1 so that IterateKX scales by one.
                if (entity.ArrowSize == 0f)
                {
                    entity.ArrowSize = (float)num2;
                    entity.ArrowScale = 1f;
                }
                reader.pointer += 2L;
                reader.ReadBS(ref reader.pointer);
            }
            reader.ReadBS(ref reader.pointer);
            reader.pointer += 2L;
        }

        internal override void ReadData(DwgStreamReader reader)
        {
            base.ReadData(reader);
            byte data = 0;
            // The first handle is read only to advance the pointer; the second is the dimension
            // style.
            reader.ReadHandle(ref reader.pointer, ref data, this.Handle, this);
            this.DimStyleHandle = reader.ReadHandle(ref reader.pointer, ref data, this.Handle, this);
        }

        private void IterateEnd(double DATA, ref int INT)
        {
            // INT holds the value of the last 1070 record, which tells which field a 1040 double
            // belongs to: 40 is arrow scale, 41 is arrow size, 147 is scale factor, and any other
            // value drops the double.
            switch (INT)
            {
                case 40:
                    ((CADLeader)this.Entity).ArrowScale = (float)DATA;
                    return;
                case 41:
                    ((CADLeader)this.Entity).ArrowSize = (float)DATA;
                    return;
                case 147:
                    this.ScaleFactor = DATA;
                    return;
            }
        }

        protected override void AddRecord(int code, object value, ref int cVal)
        {
            // Records arrive in sequence and cVal carries state between them: a 1070 record sets
            // the key for the next record, and a 1070 that arrives after key 77 is stored as
            // TextPosVert and resets the key. Example: 1070 with 41, then 1040 with 2.5, sets
            // ArrowSize to 2.5.
            switch (code)
            {
                case 1000:
                    {
                        string text = (string)value;
                        if (cVal == 5)
                        {
                            // After key 5 the name gets a trailing underscore before the lookup;
                            // keys 5 and 6 both set ArrowType from the upper-cased name.
                            text += "_";
                        }
                        if (cVal == 5 || cVal == 6)
                        {
                            CADLeader edata = this.Entity as CADLeader;
                            edata.ArrowType = (byte)Array.IndexOf<string>(CADConst.bnd, text.ToUpper());
                        }
                        break;
                    }
                case 1005:
                    this.AnnotationBlockHandle = (ulong)value;
                    break;
                case 1040:
                    this.IterateEnd((double)value, ref cVal);
                    break;
                case 1070:
                    if (cVal == 77)
                    {
                        this.TextPosVert = Convert.ToInt32(value);
                        cVal = 0;
                    }
                    else
                    {
                        cVal = Convert.ToInt32(value);
                    }
                    break;
            }
            // Every record, whether handled here or not, is passed on to the base class.
            base.AddRecord(code, value, ref cVal);
        }
    }
}
