// Stand-in for CADExportFrame.fdn, the product's DWG writing engine behind CADImport.Export.CADtoDWG (it cannot be
// had here, and a full writer of the current DWG formats would outgrow all its callers). It writes the pre-R13
// (AC1009, R12) layout that the project's own DwgObjects.DwgFileReader reads back: the header (table locators and the
// header variables that reader takes: LTSCALE, TEXTSIZE, DIMSCALE ... DIMGAP), the entities section, the blocks
// section and the BLOCK, LAYER, STYLE and LTYPE tables. Records end with the CRC-16 (seed 0xC0C1) of R12 files.
// Written: lines, points, circles, arcs, texts, polylines and lightweight polylines (with bulges and widths), solids,
// traces, inserts of blocks; other curves (ellipses, splines) as polylines of their points. Model space only.
using System;
using System.Collections.Generic;
using System.IO;
using CADImport.Export.SimpleCADtoDXF;

namespace CADImport
{
    /// <summary>
    /// Options of the DWG writer (none yet; null means the defaults)
    /// </summary>
    internal class CADExportFrameParams
    {
    }

    public class CADExportFrame
    {
        public enum CADExportFrameType
        {
            ftDWG
        }

        private const int HeaderSize = 0x6C0;
        private readonly CADConverter conv;
        private readonly MemoryStream ms = new MemoryStream();
        private readonly BinaryWriter w;
        private readonly List<CADEntity> ltypes = new List<CADEntity>(), layers = new List<CADEntity>(),
            styles = new List<CADEntity>(), blocks = new List<CADEntity>();

        protected CADExportFrame()
        {
        }

        private CADExportFrame(CADConverter conv)
        {
            this.conv = conv;
            w = new BinaryWriter(ms);
        }

        internal static bool fdn(CADImage image, string fileName, CADExportFrameType type, CADExportFrameParams exportParams)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                fdn(image, stream, type, exportParams);
            return true;
        }

        internal static void fdn(CADImage image, Stream stream, CADExportFrameType type, CADExportFrameParams exportParams)
        {
            byte[] data = new CADExportFrame(image.Converter).Write();
            stream.Write(data, 0, data.Length);
        }

        private byte[] Write()
        {
            foreach (CADEntity e in conv.LTypes)
                if (e is CADLineType && string.Compare(((CADLineType)e).Name, "BYLAYER", true) != 0 && string.Compare(((CADLineType)e).Name, "BYBLOCK", true) != 0)
                    ltypes.Add(e);
            foreach (CADEntity e in conv.Layers)
                if (e is CADLayer)
                    layers.Add(e);
            foreach (CADEntity e in conv.Styles)
                if (e is CADStyle)
                    styles.Add(e);
            foreach (CADEntity e in conv.Blocks)
            {
                CADBlock b = e as CADBlock;
                if (b != null && !b.Name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase)
                    && !b.Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase))
                    blocks.Add(b);
            }
            w.Write(new byte[HeaderSize]);
            int entities = Pos;
            if (conv.ModelLayout != null)
                foreach (CADEntity e in conv.ModelLayout.Entities)
                    Entity(e);
            int entitiesEnd = Pos, blocksStart = Pos;
            List<int> offsets = new List<int>();
            foreach (CADBlock b in blocks)
            {
                offsets.Add(Pos - blocksStart);
                int start = Begin(12, null, 0, b.Offset.Z);
                Point2(b.Offset);
                End(start);
                foreach (CADEntity e in b.Entities)
                    Entity(e);
                End(Begin(13, null, 0, 0.0));
            }
            int blocksEnd = Pos;
            int[] tables = new int[4];
            tables[0] = Table(blocks, 45, (e, i) => { w.Write((short)0); w.Write(0x40000000 | offsets[i]); });
            tables[1] = Table(layers, 41, (e, i) =>
            {
                CADLayer l = (CADLayer)e;
                int color = DXFExport.ColorToDXF(l.Color);
                w.Write((short)0);
                w.Write((short)(l.aif ? color : -color));
                w.Write((short)Math.Max(0, ltypes.IndexOf(l.arh)));
            });
            tables[2] = Table(styles, 198, (e, i) =>
            {
                CADStyle s = (CADStyle)e;
                w.Write((short)0);
                w.Write((double)s.ark);
                w.Write((double)s.art);
                w.Write(s.aro * Math.PI / 180.0);
                w.Write(s.ars);
                w.Write((double)s.arn);
                Name(s.arp, 128);
            });
            tables[3] = Table(ltypes, 191, (e, i) =>
            {
                List<double> dashes = ((CADLineType)e).Lines.Elements.ConvertAll(el => el.Dash);
                if (dashes.Count > 12)
                    dashes.RemoveRange(12, dashes.Count - 12);
                double length = 0.0;
                foreach (double d in dashes)
                    length += Math.Abs(d);
                w.Write((short)0);
                w.Write(new byte[48]);
                w.Write((byte)'A');
                w.Write((byte)dashes.Count);
                w.Write(length);
                foreach (double d in dashes)
                    w.Write(d);
            });
            Header(entities, entitiesEnd, blocksStart, blocksEnd, tables);
            return ms.ToArray();
        }

        private int Pos
        {
            get { return (int)ms.Position; }
        }

        /// <summary>
        /// File header: version, section and table locators (BLOCK, LAYER, STYLE, LTYPE; VPORT at 0x500, empty) and
        /// the header variables at their R12 offsets
        /// </summary>
        private void Header(int entities, int entitiesEnd, int blocksStart, int blocksEnd, int[] tables)
        {
            int[] sizes = { 45, 41, 198, 191 };
            List<CADEntity>[] lists = { blocks, layers, styles, ltypes };
            ms.Position = 0;
            w.Write(System.Text.Encoding.ASCII.GetBytes("AC1009"));
            ms.Position = 0x14;
            foreach (int v in new int[] { entities, entitiesEnd, blocksStart, 0, blocksEnd, 0 })
                w.Write(v);
            for (int i = 0; i < 4; i++)
                Locator(sizes[i], lists[i].Count, tables[i]);
            HeadVarStruct hv = conv.HeadStruct;
            DimStyleStruct d = hv.DimStyleStruct;
            Double(0x132, hv.LScale > 0 ? hv.LScale : 1.0);
            Double(0x13A, hv.TextSize);
            Double(0x1A3, d.Scale);
            Double(0x1AB, d.Asz);
            Double(0x1B3, d.Exo);
            Double(0x1C3, d.Exe);
            Double(0x1DB, d.Txt);
            Double(0x1E3, d.Cen);
            ms.Position = 0x1F5;
            w.Write(d.Tih);
            w.Write(d.Toh);
            ms.Position = 0x1F9;
            w.Write((byte)d.Tad);
            ms.Position = 0x500;
            Locator(253, 0, HeaderSize);
            Double(0x6AB, d.Gap);
        }

        private void Locator(int size, int count, int start)
        {
            w.Write((short)size);
            w.Write((short)count);
            w.Write((short)0);
            w.Write(start);
        }

        private void Double(int offset, double value)
        {
            ms.Position = offset;
            w.Write(value);
        }

        /// <summary>
        /// Table of fixed-size records: flag, name (32 octets), the record's own fields, CRC
        /// </summary>
        private int Table(List<CADEntity> items, int size, Action<CADEntity, int> fields)
        {
            int start = Pos;
            for (int i = 0; i < items.Count; i++)
            {
                int rec = Pos;
                CADEntity e = items[i];
                w.Write((byte)(e is CADLayer ? ((CADLayer)e).Flags & 5 : 0));
                Name(e is CADLayer ? ((CADLayer)e).Name : e is CADBlock ? ((CADBlock)e).Name : e is CADStyle ? ((CADStyle)e).Name : ((CADLineType)e).Name, 32);
                fields(e, i);
                w.Write(new byte[rec + size - 2 - Pos]);
                Crc(rec);
            }
            return start;
        }

        /// <summary>
        /// Fixed-length name (at most length - 1 characters, the rest zeros)
        /// </summary>
        private void Name(string s, int length)
        {
            byte[] b = new byte[length];
            byte[] text = Encode(s ?? string.Empty);
            Array.Copy(text, b, Math.Min(text.Length, length - 1));
            w.Write(b);
        }

        /// <summary>
        /// Text in the code page DwgFileReader reads (Cyrillic letters at 192..255)
        /// </summary>
        private static byte[] Encode(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
                b[i] = (byte)(s[i] >= 0x410 && s[i] <= 0x44F ? s[i] - 848 : s[i] < 256 ? s[i] : '?');
            return b;
        }

        private void Crc(int start)
        {
            byte[] data = ms.GetBuffer();
            int crc = 0xC0C1;
            for (int i = start; i < Pos; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            w.Write((ushort)crc);
        }

        /// <summary>
        /// Starts an entity record: kind, flags, length (set by End), layer, options, colour, line type and elevation
        /// (threeD: the flag that marks the 3D points of a point)
        /// </summary>
        private int Begin(byte kind, CADEntity e, int opts, double z, bool threeD = false)
        {
            int start = Pos, color = e == null ? 256 : DXFExport.ColorToDXF(e.Color), lt = e == null ? -1 : ltypes.IndexOf(e.LineType);
            int layer = e == null ? -1 : layers.IndexOf(e.Layer);
            byte flag = (byte)((color < 256 ? 1 : 0) | (lt >= 0 ? 2 : 0) | (threeD || z != 0.0 ? 4 : 0));
            w.Write(kind);
            w.Write(flag);
            w.Write((short)0);
            w.Write((short)Math.Max(0, layer >= 0 ? layer : layers.FindIndex(l => ((CADLayer)l).Name == "0")));
            w.Write((short)opts);
            if (color < 256)
                w.Write((byte)color);
            if (lt >= 0)
                w.Write((short)lt);
            if (!threeD && z != 0.0)
                w.Write(z);
            return start;
        }

        private void End(int start)
        {
            int end = Pos;
            ms.Position = start + 2;
            w.Write((short)(end - start + 2));
            ms.Position = end;
            Crc(start);
        }

        private void Point2(DPoint p)
        {
            w.Write(p.X);
            w.Write(p.Y);
        }

        private void Point3(DPoint p)
        {
            Point2(p);
            w.Write(p.Z);
        }

        private static bool Default(DPoint extrusion)
        {
            return extrusion.X == 0.0 && extrusion.Y == 0.0 && (extrusion.Z == 1.0 || extrusion.Z == 0.0);
        }

        private void Extrusion(DPoint extrusion)
        {
            if (!Default(extrusion))
                Point3(extrusion);
        }

        private void Entity(CADEntity e)
        {
            int start;
            switch (e.EntType)
            {
                case EntityType.Line:
                    CADLine line = (CADLine)e;
                    start = Begin(1, e, Default(line.Extrusion) ? 0 : 1, 0.0);
                    Point3(line.Point);
                    Point3(line.Point1);
                    Extrusion(line.Extrusion);
                    break;
                case EntityType.Point:
                    CADPoint point = (CADPoint)e;
                    start = Begin(2, e, Default(point.Extrusion) ? 0 : 1, 0.0, true);
                    Point3(point.Point);
                    Extrusion(point.Extrusion);
                    break;
                case EntityType.Circle:
                case EntityType.Arc:
                    CADCircle circle = (CADCircle)e;
                    bool arc = e.EntType == EntityType.Arc;
                    start = Begin(arc ? (byte)8 : (byte)3, e, Default(circle.Extrusion) ? 0 : 1, circle.Point.Z);
                    Point2(circle.Point);
                    w.Write(circle.Radius);
                    if (arc)
                    {
                        w.Write(((CADArc)e).StartParam * Math.PI / 180.0);
                        w.Write(((CADArc)e).EndParam * Math.PI / 180.0);
                    }
                    Extrusion(circle.Extrusion);
                    break;
                case EntityType.Solid:
                case EntityType.Trace:
                    CADSolid solid = (CADSolid)e;
                    start = Begin(e.EntType == EntityType.Solid ? (byte)11 : (byte)9, e, Default(solid.Extrusion) ? 0 : 1, solid.Point.Z);
                    Point2(solid.Point);
                    Point2(solid.Point1);
                    Point2(solid.Point2);
                    Point2(solid.Point3);
                    Extrusion(solid.Extrusion);
                    break;
                case EntityType.Text:
                    start = Text((CADText)e);
                    break;
                case EntityType.Insert:
                    CADInsert ins = (CADInsert)e;
                    int index = blocks.IndexOf(ins.Block);
                    if (index < 0)
                        return;
                    DPoint sc = ins.Scale;
                    start = Begin(14, e, (sc.X != 1.0 ? 1 : 0) | (sc.Y != 1.0 ? 2 : 0) | (ins.Angle != 0f ? 4 : 0) | (sc.Z != 1.0 ? 8 : 0)
                        | (Default(ins.Extrusion) ? 0 : 256), ins.Point.Z);
                    w.Write((short)index);
                    Point2(ins.Point);
                    if (sc.X != 1.0)
                        w.Write(sc.X);
                    if (sc.Y != 1.0)
                        w.Write(sc.Y);
                    if (ins.Angle != 0f)
                        w.Write(ins.Angle * Math.PI / 180.0);
                    if (sc.Z != 1.0)
                        w.Write(sc.Z);
                    Extrusion(ins.Extrusion);
                    break;
                case EntityType.Polyline:
                case EntityType.LWPolyline:
                    Polyline((CADPolyLine)e);
                    return;
                default:
                    CADPolylineBase curve = e as CADPolylineBase;
                    if (curve != null && curve.PolyPoints != null && curve.PolyPoints.Count > 1)
                        Polyline(curve);
                    return;
            }
            End(start);
        }

        private int Text(CADText t)
        {
            int style = styles.IndexOf(t.AppliedStyle);
            bool align = t.HAlign != 0 || t.VAlignCode != 0;
            int opts = (t.RotationAngle != 0f ? 1 : 0) | (t.WidthScale != 1f ? 2 : 0) | (t.SkewAngle != 0f ? 4 : 0) | (style >= 0 ? 8 : 0)
                | (t.HAlign != 0 ? 32 : 0) | (align ? 64 : 0) | (Default(t.Extrusion) ? 0 : 128) | (t.VAlignCode != 0 ? 256 : 0);
            int start = Begin(7, t, opts, t.Point.Z);
            Point2(t.Point);
            w.Write(t.BaseHeight);
            byte[] text = Encode(t.Text ?? string.Empty);
            w.Write((short)text.Length);
            w.Write(text);
            if (t.RotationAngle != 0f)
                w.Write(t.RotationAngle * Math.PI / 180.0);
            if (t.WidthScale != 1f)
                w.Write((double)t.WidthScale);
            if (t.SkewAngle != 0f)
                w.Write(t.SkewAngle * Math.PI / 180.0);
            if (style >= 0)
                w.Write((byte)style);
            if (t.HAlign != 0)
                w.Write(t.HAlign);
            if (align)
                Point2(t.InsertionPoint);
            Extrusion(t.Extrusion);
            if (t.VAlignCode != 0)
                w.Write(t.VAlignCode);
            return start;
        }

        /// <summary>
        /// POLYLINE, its VERTEX records and SEQEND; a curve that is not a polyline gives a polyline of its points
        /// </summary>
        private void Polyline(CADPolylineBase curve)
        {
            CADPolyLine pl = curve as CADPolyLine;
            double sw = pl == null ? 0.0 : pl.defaultStartWidth != 0f || pl.defaultEndWidth != 0f ? pl.defaultStartWidth : pl.GlobalWidth;
            double ew = pl == null ? 0.0 : pl.defaultStartWidth != 0f || pl.defaultEndWidth != 0f ? pl.defaultEndWidth : pl.GlobalWidth;
            DPoint extrusion = pl == null ? new DPoint(0, 0, 1) : pl.Extrusion;
            int start = Begin(19, curve, 1 | (sw != 0.0 ? 2 : 0) | (ew != 0.0 ? 4 : 0) | (Default(extrusion) ? 0 : 8), 0.0);
            w.Write((byte)(curve.Closed ? 1 : 0));
            if (sw != 0.0)
                w.Write(sw);
            if (ew != 0.0)
                w.Write(ew);
            Extrusion(extrusion);
            End(start);
            if (pl != null)
                foreach (CADEntity v in pl.Vertexes)
                {
                    CADVertex vx = v as CADVertex;
                    if (vx == null)
                        continue;
                    DPoint p = vx.Point;
                    if (Math.Abs(p.Z) < 1E-06)
                        p.Z += pl.elevation;
                    Vertex(curve, p, vx.startWidth, vx.endWidth, vx.Bulge);
                }
            else
                foreach (DPoint p in curve.PolyPoints)
                    Vertex(curve, p, 0.0, 0.0, 0.0);
            End(Begin(17, curve, 0, 0.0));
        }

        private void Vertex(CADEntity owner, DPoint p, double sw, double ew, double bulge)
        {
            int start = Begin(20, owner, (sw != 0.0 ? 1 : 0) | (ew != 0.0 ? 2 : 0) | (bulge != 0.0 ? 4 : 0), p.Z);
            Point2(p);
            if (sw != 0.0)
                w.Write(sw);
            if (ew != 0.0)
                w.Write(ew);
            if (bulge != 0.0)
                w.Write(bulge);
            End(start);
        }
    }
}
