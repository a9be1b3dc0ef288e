/*
 * Base for objects that read their own positioned fields: ReadEntityFields only sets ee.pointer to
 * ObjectBeginning plus BitSize, so subclasses must read their fields before calling it.
 */
using System;

using CADImport;

namespace DwgObjects {
    [Serializable()]
    internal class PositionedDwgObject : EntityObject {
        internal override void ReadEntityFields(DwgReader ee) {
            var num = this.ObjectBeginning;
            num += this.BitSize;
            ee.pointer = num;
        }
    }
}
