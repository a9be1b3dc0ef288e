/* Replacement for Graphics.EnumerateMetafile, which Mono's System.Drawing does not implement (it throws
 * NotImplementedException). MetaForm (CADImport.Export.MetaExport) turns metafile records into DXF in its
 * Graphics.EnumerateMetafileProc callback; this class reads the records from the metafile's bytes and calls that
 * callback as GDI+ does: EMF records (EMR: u32 type, u32 size, data) with their type as EmfPlusRecordType and the data
 * after the 8-byte header; EMF+ records (u16 type, u16 flags, u32 size, u32 data size, data) from the EMR_GDICOMMENT
 * records tagged "EMF+". In a file with EMF+ records the plain EMF records (which draw the same again) are skipped,
 * except those after an EmfPlusGetDC record, as GDI+ plays them. The bytes come from Open(file), which keeps them with
 * the Metafile it returns; a Metafile made otherwise (recorded in memory: libgdiplus records nothing) gives no records.
 * WMF records are not read (MetaForm handles none). Compiled into CADImport.dll (002_CADImport/CADImport.csproj).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CADImport.Export.MetaExport
{
    internal static class MetafileRecords
    {
        private static readonly ConditionalWeakTable<Metafile, byte[]> files = new ConditionalWeakTable<Metafile, byte[]>();

        /// <summary>
        /// new Metafile(fileName), keeping the file's bytes for EnumerateMetafile
        /// </summary>
        internal static Metafile Open(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            Metafile metafile = new Metafile(fileName);
            files.Add(metafile, data);
            return metafile;
        }

        /// <summary>
        /// Stands for graphics.EnumerateMetafile(metafile, destPoint, srcRect, unit, callback): the callback gets every
        /// record in file order until it returns false or EMR_EOF
        /// </summary>
        internal static void EnumerateMetafile(Graphics graphics, Metafile metafile, Point destPoint, Rectangle srcRect,
            GraphicsUnit unit, Graphics.EnumerateMetafileProc callback)
        {
            byte[] data;
            if (!files.TryGetValue(metafile, out data))
                return;
            bool plus = false, gdi = false;
            for (int pos = 0; pos + 8 <= data.Length;)
            {
                int type = BitConverter.ToInt32(data, pos), size = BitConverter.ToInt32(data, pos + 4);
                if (size < 8 || size > data.Length - pos)
                    return;
                if (type == 70 && size >= 16 && BitConverter.ToInt32(data, pos + 12) == 0x2B464D45)
                {
                    int end = pos + 12 + Math.Min(BitConverter.ToInt32(data, pos + 8), size - 12);
                    for (int p = pos + 16; p + 12 <= end;)
                    {
                        int plusSize = BitConverter.ToInt32(data, p + 4), dataSize = BitConverter.ToInt32(data, p + 8);
                        if (plusSize < 12 || plusSize > end - p || dataSize > plusSize - 12)
                            break;
                        int plusType = BitConverter.ToUInt16(data, p);
                        plus = true;
                        gdi = plusType == (int)EmfPlusRecordType.GetDC;
                        if (!Play(callback, (EmfPlusRecordType)plusType, BitConverter.ToUInt16(data, p + 2), data, p + 12, dataSize))
                            return;
                        p += plusSize;
                    }
                }
                else if ((!plus || gdi || type == 1 || type == 14) && !Play(callback, (EmfPlusRecordType)type, 0, data, pos + 8, size - 8))
                    return;
                if (type == 14)
                    return;
                pos += size;
            }
        }

        private static bool Play(Graphics.EnumerateMetafileProc callback, EmfPlusRecordType type, int flags, byte[] data, int offset, int size)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(size, 1));
            try
            {
                Marshal.Copy(data, offset, p, size);
                return callback(type, flags, size, p, null);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
