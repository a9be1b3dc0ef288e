/*
 * Reads a table entity from DWG data. ReadData reads a block handle after the base fields,
 * ReadEntityFields reads the table's 3D point, and ResolveReferences later turns a nonzero handle
 * into a CADBlock.
 */
using System;

using CADImport;

namespace DwgObjects {
    [Serializable()]
    internal class AcadTableObject : PositionedDwgObject {
        private ulong blockHandle;
        internal override void ReadData(DwgReader ee) {
            base.ReadData(ee);
            byte b = 0;
            this.blockHandle = ee.ReadHandle(ref ee.pointer, ref b, this.Handle, this);
        }
        internal override void ReadEntityFields(DwgReader ee) {
            ((CADAcadTable)this.Entity).Point = ee.Read3D(ref ee.pointer);
            base.ReadEntityFields(ee);
        }
        internal override void ResolveReferences(DwgReader ee) {
            if (this.blockHandle != 0uL)
                ((CADAcadTable)this.Entity).aqe = ee.ObjByHandle<CADBlock>(this.blockHandle);
            base.ResolveReferences(ee);
        }
    }
}
