/*
 * Sets up the DWG converter's sections after the base setup: the Entities section is attached to
 * Main, and each section from Tables up to, but not including, VPorts is named from the fixed list
 * by its enum value. Entities is skipped because it is not cast to CADTable.
 * DWGSectionsCreateAndAppend builds an object of a given type and appends it to a parent,
 * returning null if the object is not a CADEntity or the parent rejects it.
 */
using System;
using CADImport;
using CADImport.FaceModule;

namespace CADImport.DWG
{
    public class DWGConverter : CADConverter
    {
        public override void Initialize()
        {
            string[] names = { "TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYERS", "STYLE",
				"DIMSTYLE", "BLOCK_RECORD", "VPORTS", "MLINESTYLES" };

            base.Initialize();
            Main.AddEntity(GetSection(ConvSection.Entities));

            for (ConvSection i = ConvSection.Tables; i != ConvSection.VPorts; i++)
            {
                if (i != ConvSection.Entities)
                    ((CADTable)GetSection(i)).name = names[(int)i];
            }
        }

        private CADEntity DWGSectionsCreateAndAppend(CADEntity q, Type type)
        {
            object ent = Activator.CreateInstance(type);
            if (ent is CADEntity)
            {
                if (q.AddEntity((CADEntity)ent) == false)
                    return null;
                return (CADEntity)ent;
            }
            return null;
        }

        internal void Reset()
        {
        }
    }
}
