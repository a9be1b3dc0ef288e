/*
 * Reads a layout object and links it into the converter. ReadData walks the record field by field
 * and keeps only the plot layout flags, name, tab order, paper-space block handle and, from
 * version 7, the viewport handles. Every other value is read only to move reader.pointer, so the
 * order and version checks must match the stream exactly or every later field shifts.
 * ResolveReferences then puts the plot settings and the resolved paper-space block on the
 * CADLayout and registers it with the converter. If viewport handles were read, it hands them to
 * the reader and calls InitViewports.
 */
using System;
using CADImport;

namespace DwgObjects
{
    [Serializable]
    class LayoutObject : EntityObject
    {
        /// <summary>
        /// Filled during ReadData and copied onto the CADLayout only in ResolveReferences.
        /// </summary>
        internal App.Registration.PlotSettings plotSettings;
        protected ulong paperSpaceHandle;
        /// <summary>
        /// Stays null unless a version 7+ record lists at least one viewport.
        /// </summary>
        protected CADCollection<ulong> viewportHandles;

        internal override void ResolveReferences(DwgReader reader)
        {
            CADImport.CADLayout layout = (CADImport.CADLayout)Entity;
            layout.PlotSettings = this.plotSettings;
            layout.PaperSpaceBlock = reader.ObjByHandle<CADImport.CADBlock>(paperSpaceHandle);
            reader.Converter.AddOrReplaceLayout(layout);
            base.ResolveReferences(reader);
            // Only layouts that read viewport handles overwrite the reader's shared
            // viewportHandles before InitViewports runs; other layouts leave whatever an earlier
            // layout stored there.
            if (viewportHandles != null)
            {
                reader.viewportHandles = viewportHandles;
                reader.InitViewports();
            }
        }

        internal override void ReadData(DwgReader reader)
        {
            CADImport.CADLayout layout = (CADImport.CADLayout)Entity;
            byte pHCode = 0;
            // Values read below and not stored are still needed, because each read moves
            // reader.pointer to the next field.
            ReadObjHeader(reader);
            reader.ReadText(this, ref reader.pointer);
            reader.ReadText(this, ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.ReadText(this, ref reader.pointer);
            reader.Read2D(ref reader.pointer);
            plotSettings = new App.Registration.PlotSettings();
            plotSettings.plotLayoutFlags = reader.ReadBS(ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            reader.Read2D(ref reader.pointer);
            reader.Read2D(ref reader.pointer);
            // Files before version 7 hold one extra text field here.
            if ((int)Version < 7)
            {
                reader.ReadText(this, ref reader.pointer);
            }
            reader.Read2D(ref reader.pointer);
            reader.ReadText(this, ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            // From version 7 three short fields follow that older files lack.
            if ((int)Version >= 7)
            {
                reader.ReadBS(ref reader.pointer);
                reader.ReadBS(ref reader.pointer);
                reader.ReadBS(ref reader.pointer);
            }
            layout.Name = reader.ReadText(this, ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            layout.tabOrder = reader.ReadBS(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.Read2RD(ref reader.pointer);
            reader.Read2RD(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.ReadBD(ref reader.pointer);
            reader.ReadBS(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            reader.Read3D(ref reader.pointer);
            // The viewport count exists only from version 7; older files get 0, so the handle loop
            // at the end is skipped.
            short viewportsCount;
            if ((int)Version >= 7)
            {
                viewportsCount = reader.ReadBS(ref reader.pointer);
            }
            else
            {
                viewportsCount = 0;
            }

            // All handle reads share pHCode. Only the paper-space handle and the viewport handles
            // are kept; the other handles are read just to stay aligned.
            reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
            ReadOwnerHandles(reader);

            // Version 7 adds one handle here and version 8 a second one, both ahead of the
            // paper-space handle.
            if ((int)Version >= 7)
            {
                reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
                if ((int)Version >= 8)
                    reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
            }
            paperSpaceHandle = reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
            reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
            // Two further handles are skipped before the viewport list.
            for (int x = 0; x < 2; x++)
            {
                reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this);
            }

            if ((int)Version >= 7 && viewportsCount > 0)
            {
                // The collection is sized to viewportsCount, and handles are added in stream
                // order.
                viewportHandles = new CADCollection<ulong>(viewportsCount);
                for (int y = 0; y < viewportsCount; y++)
                {
                    viewportHandles.Add(reader.ReadHandle(ref reader.pointer, ref pHCode, Handle, this));
                }
            }
        }
    }
}
