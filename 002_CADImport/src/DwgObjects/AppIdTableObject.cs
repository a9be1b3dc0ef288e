/*
 * Supplies the single "APPID" table in the Tables section as the entity for application-id
 * records, and reads each record's name and flags.
 */
using System;

using CADImport;
using CADImport.FaceModule;

namespace DwgObjects {
    [Serializable()]
    internal class AppIdTableObject : DwgObject {
        /// <summary>
        /// Returns an existing "APPID" table, or creates one and adds it to the section, so
        /// repeated calls yield the same table. Every entity in the Tables section is cast to
        /// CADTable, so any other type there throws InvalidCastException.
        /// </summary>
        internal override CADEntity CreateEntity(DwgReader ee) {
            CADTable cADTable = null;
            CADEntityCollection entities = ee.Converter.GetSection(ConvSection.Tables).Entities;
            for (var i = 0; i < entities.Count; i++)
                if (((CADTable)entities[i]).Name == "APPID") {
                    cADTable = (CADTable)entities[i];
                    break;
                }
            if (cADTable == null) {
                cADTable = new CADTable();
                cADTable.Name = "APPID";
                ee.Converter.GetSection(ConvSection.Tables).AddEntity(cADTable);
            }
            return cADTable;
        }
        internal override void ReadData(DwgReader ee) {
            var cADPenTableItem = (CADPenTableItem)this.Entity;
            var num = 0;
            // ReadObjectName returns the name and fills num with the flags, which are then
            // narrowed to short.
            cADPenTableItem.Name = ee.ReadObjectName(this, ref num, this.Version);
            cADPenTableItem.Flags = (short)num;
        }
    }
}
