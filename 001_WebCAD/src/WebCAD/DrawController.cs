/*
 * Implements the viewer's commands as static methods. Each command takes a drawing id, looks up
 * its DrawingState in DrawingManager and forwards the call to its CADDrawing. The answers are
 * plain values, anonymous objects or lists that can be serialized for the client. Opening a file
 * registers a new drawing and hands back its id, view commands change the draw matrix and return
 * it as rows, and exports write a temp file through Export and return its URL. Listing, selecting
 * and searching entities read the CADImport picture when the engine exposes one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Web.Script.Serialization;
using CADImport;
using WebCAD.Engines;

namespace WebCAD
{
    /// <summary>
    /// The viewer's commands (see CADHandler): each parameter is read by its name from the request
    /// </summary>
    public static class DrawController
    {
        /// <summary>
        /// DrawingManager.Get returns null for a null or unknown id, and both cases become an
        /// EngineException that names the id, so a command never works on a missing drawing.
        /// </summary>
        private static DrawingState State(string id)
        {
            DrawingState ds = DrawingManager.Get(id);
            if (ds == null)
                throw new EngineException("Unknown drawing id \"" + id + "\"");
            return ds;
        }
        private static CADDrawing Drawing(string id)
        {
            return State(id).Drawing;
        }
        /// <summary>
        /// Converts the current 4x4 draw matrix into an array of rows, the shape most view commands
        /// send back to the client.
        /// </summary>
        private static double[][] Matrix(CADDrawing d)
        {
            return Utils.MatrixToArrayArray(d.GetDrawMatrix());
        }
        /// <summary>
        /// 16 numbers (4x4, row by row) or 12 (4 rows of 3; the 4th column is then 0,0,0,1)
        /// </summary>
        private static double[,] ParseMatrix(string text)
        {
            string[] parts = text.Split(',');
            // cols is only used once the count has passed the check. With 12 numbers the rows have
            // 3 columns, so i=5 goes to m[1,2] and i=11 to m[3,2]. With 16 numbers, i=5 goes to
            // m[1,1].
            int cols = parts.Length == 16 ? 4 : 3;
            if (parts.Length != 16 && parts.Length != 12)
                throw new EngineException("A matrix needs 12 or 16 numbers");
            // Starting from the default matrix means the cells that 12 numbers do not fill keep
            // their preset values.
            double[,] m = Utils.GetDefaultMatrix();
            for (int i = 0; i < parts.Length; i++)
                m[i / cols, i % cols] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            return m;
        }
        private static ulong ParseHandle(string handle)
        {
            // Every leading '$' is trimmed and the rest is read as hex, so "$1A" gives 26. Text
            // that is not hex throws FormatException.
            return Convert.ToUInt64(handle.TrimStart('$'), 16);
        }
        private static FRect ToFRect(DRect b)
        {
            return new FRect { Left = b.left, Top = b.top, Z1 = b.z1, Right = b.right, Bottom = b.bottom, Z2 = b.z2 };
        }
        private static object Open(string file)
        {
            // A null stream makes the engine load from the path. If the engine fails, Add still
            // returns a state that holds an ErrorDrawing, so the client still gets an id to use.
            DrawingState ds = DrawingManager.Add(null, file);
            return new { id = ds.Id, layout = ds.Drawing.GetCurrentLayout(), name = ds.DocumentName };
        }
        private static string SourcePath(string file)
        {
            // A relative name is looked up inside SourcesDir, so "plan.dxf" becomes
            // SourcesDir\plan.dxf, while a rooted path is used as it is.
            return Path.IsPathRooted(file) ? file : Path.Combine(DrawingManager.SourcesDir, file);
        }
        private static Bitmap Render(CADDrawing d, int w, int h, string matrix, Color fc, Color bc, byte mode)
        {
            // Getting the canvas and drawing on it both happen under the drawing's CanvasLock, so
            // two renders through this method on one drawing do not overlap. The caller owns the
            // returned bitmap and disposes it.
            lock (d.CanvasLock)
            {
                Bitmap bmp = d.GetCanvas(w, h);
                // With an empty matrix the current one is drawn. A given matrix is only passed to
                // Draw, and SetDrawMatrix is not called here.
                d.Draw(ref bmp, string.IsNullOrEmpty(matrix) ? d.GetDrawMatrix() : ParseMatrix(matrix), fc, bc, mode);
                return bmp;
            }
        }
        private static string Export(string ext, Func<string, bool> save)
        {
            string url;
            // NewTempFile creates TempDir if needed and returns a path with a GUID name. url is
            // relative to the site when TempDir came from a "~/" setting, and otherwise it is just
            // the file name.
            string file = DrawingManager.NewTempFile(ext, out url);
            // When save returns false, the result is an EngineException that names the extension,
            // so a URL is returned only after a successful save.
            if (!save(file))
                throw new EngineException("The drawing could not be saved as " + ext);
            return url;
        }
        private static string SavePdf(string id, int pgWidth, int pgHeight, int margin, int mode, string ext_opts, RectangleF clip)
        {
            CADDrawing d = Drawing(id);
            // clip is RectangleF.Empty for a whole-drawing export, and ext_opts is JSON text that
            // is passed to the engine unparsed.
            return Export(".pdf", f => d.SaveAsPDF(f, pgWidth, pgHeight, margin, clip, mode, ext_opts));
        }
        private static void SetLayerColors(DrawingState ds, Predicate<LayerData> which, Color color)
        {
            foreach (LayerData layer in ds.Drawing.GetLayers())
                if (which(layer))
                {
                    // Only the first change to a layer records its colour, so ResetLayerColor
                    // brings back the colour from before any change, even after several changes.
                    if (!ds.SavedLayerColors.ContainsKey(layer.Handle))
                        ds.SavedLayerColors[layer.Handle] = layer.Color;
                    ds.Drawing.SetLayerColor(layer.Handle, color);
                }
        }
        /// <summary>
        /// The CADImport picture behind the drawing, or null when the engine is not CADImport's
        /// </summary>
        private static CADImage Image(string id)
        {
            return Drawing(id).GetInstance() as CADImage;
        }
        private static Dictionary<string, object> EntityInfo(CADEntity e)
        {
            // handle is upper-case hex without '$', so 26 gives "1A", which ParseHandle reads
            // back.
            return new Dictionary<string, object>
            {
                { "handle", e.Handle.ToString("X") },
                { "type", e.EntType.ToString() },
                { "layer", e.Layer != null ? e.Layer.Name : null },
                { "box", ToFRect(e.Box) }
            };
        }

        public static bool IsAlive()
        {
            return true;
        }
        public static string GetEngine()
        {
            // The answer is empty when the configured EngineType could not be loaded.
            return DrawingManager.EngineType != null ? DrawingManager.EngineType.Name : string.Empty;
        }
        public static string[] GetSources()
        {
            if (!Directory.Exists(DrawingManager.SourcesDir))
                return new string[0];
            // Only bare file names are returned. They are sorted ordinally, so "B.dxf" comes
            // before "a.dxf".
            string[] files = Array.ConvertAll(Directory.GetFiles(DrawingManager.SourcesDir), Path.GetFileName);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }
        public static object SetSource(string name, string id = null)
        {
            // The previous drawing is closed first, and Remove does nothing for a null or unknown
            // id. Path.GetFileName keeps only the last part of name, so the file is looked up
            // directly in SourcesDir.
            DrawingManager.Remove(id);
            return Open(Path.Combine(DrawingManager.SourcesDir, Path.GetFileName(name)));
        }
        public static object OpenDrawing(string file)
        {
            return Open(SourcePath(file));
        }
        public static object InitDrawing(string id, int w, int h, string matrix = null)
        {
            CADDrawing d = Drawing(id);
            // Init receives the canvas size under the keys "w" and "h". A matrix, if one is given,
            // is set afterwards.
            d.Init(new Dictionary<string, object> { { "w", w }, { "h", h } });
            if (!string.IsNullOrEmpty(matrix))
                d.SetDrawMatrix(ParseMatrix(matrix));
            return new { matrix = Matrix(d), layout = d.GetCurrentLayout() };
        }
        public static string GetImage(string id, int w, int h, string matrix = null, string fc = "#000000", string bc = "#ffffff", byte mode = 0)
        {
            // The colours are in HTML notation such as "#000000", and ColorTranslator also accepts
            // names such as "red".
            using (Bitmap bmp = Render(Drawing(id), w, h, matrix, ColorTranslator.FromHtml(fc), ColorTranslator.FromHtml(bc), mode))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                // The answer is a data URL that the client can use directly as an image source.
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }
        public static string SaveImage(string id, int w, int h, string format = "png")
        {
            ImageFormat f;
            // format selects both the encoder and the file extension, so "jpeg" and "jpg" produce
            // files ending in .jpeg and .jpg.
            switch (format.ToLowerInvariant())
            {
                case "png": f = ImageFormat.Png; break;
                case "bmp": f = ImageFormat.Bmp; break;
                case "jpg": case "jpeg": f = ImageFormat.Jpeg; break;
                default: throw new EngineException("Unsupported picture format \"" + format + "\"");
            }
            // Saved pictures use the stored matrix, with black drawn on white in mode 0.
            using (Bitmap bmp = Render(Drawing(id), w, h, null, Color.Black, Color.White, 0))
                return Export("." + format.ToLowerInvariant(), file => { bmp.Save(file, f); return true; });
        }
        public static double[][] GetNewMatrix(string id, double x, double y, double z, int px, int py, float left, float top, float width, float height)
        {
            CADDrawing d = Drawing(id);
            // The client's drawing point, pixel position and view rectangle go to
            // ImportRedlineFigure. The matrix that call leaves behind is then read.
            d.ImportRedlineFigure(new WebCAD.Engines.CADPoint { X = x, Y = y, Z = z }, new Point(px, py), new RectangleF(left, top, width, height));
            double[,] m = d.GetDrawMatrixInternal();
            // The same matrix is stored as the view of the current layout and then returned.
            d.StoreView(d.GetCurrentLayout(), m);
            return Utils.MatrixToArrayArray(m);
        }
        public static bool SetDrawingMatrix(string id, string matrix)
        {
            Drawing(id).SetDrawMatrix(ParseMatrix(matrix));
            return true;
        }
        public static double[][] GetDrawingMatrix(string id)
        {
            return Matrix(Drawing(id));
        }
        public static double[][] FitToWindow(string id)
        {
            CADDrawing d = Drawing(id);
            d.FitToWindow(false);
            return Matrix(d);
        }
        public static object GetExtents(string id)
        {
            double[] min, max;
            Drawing(id).GetExtents(out min, out max);
            // The anonymous object serializes with two arrays, min and max.
            return new { min, max };
        }
        public static object GetBox(string id)
        {
            double[] min, max;
            Drawing(id).GetBox(out min, out max);
            return new { min, max };
        }
        public static double[][] SetView(string id, int mode)
        {
            CADDrawing d = Drawing(id);
            // The mode is first recorded and then applied, and the resulting matrix is returned.
            d.SetViewMode(mode);
            d.ApplyViewMode(mode);
            return Matrix(d);
        }
        public static ViewMode GetView(string id)
        {
            return Drawing(id).GetViewMode();
        }
        public static double[][] Rotate(string id, double x, double y, double z)
        {
            CADDrawing d = Drawing(id);
            d.Rotate(x, y, z);
            return Matrix(d);
        }
        public static bool SetShowLineWeight(string id, bool show)
        {
            Drawing(id).SetShowLineWeight(show);
            return true;
        }
        public static List<LayerData> GetLayers(string id)
        {
            return Drawing(id).GetLayers();
        }
        public static bool SetLayerVisible(string id, ulong handle, bool visible)
        {
            Drawing(id).SetLayerVisible(handle, visible);
            return true;
        }
        public static int GetLayerColor(string id, int index)
        {
            return Drawing(id).GetLayerColor(index);
        }
        public static bool SetLayerColor(string id, ulong handle, string color)
        {
            // Only the layer with this handle is recoloured, so an unknown handle changes nothing.
            SetLayerColors(State(id), l => l.Handle == handle, ColorTranslator.FromHtml(color));
            return true;
        }
        public static bool SetLayerColorA(string id, string color)
        {
            // Every layer is recoloured, and each layer's first original colour is saved.
            SetLayerColors(State(id), l => true, ColorTranslator.FromHtml(color));
            return true;
        }
        public static bool ResetLayerColor(string id)
        {
            DrawingState ds = State(id);
            // Each saved ARGB int is turned back into a Color. The record is then cleared, so a
            // later change saves fresh originals.
            foreach (KeyValuePair<ulong, int> saved in ds.SavedLayerColors)
                ds.Drawing.SetLayerColor(saved.Key, Color.FromArgb(saved.Value));
            ds.SavedLayerColors.Clear();
            return true;
        }
        public static List<LayoutData> GetLayouts(string id)
        {
            return Drawing(id).GetLayouts();
        }
        public static double[][] SetLayout(string id, int index)
        {
            CADDrawing d = Drawing(id);
            d.SetCurrentLayout(index);
            // A layout is fitted to the window only when no view has been stored for it.
            if (!d.HasStoredView(index))
                d.FitToWindow(true);
            return Matrix(d);
        }
        public static List<KeyValuePair<string, object>> GetSelectedEntityInfo(string id, float x, float y, bool unselect)
        {
            DrawingState ds = State(id);
            List<KeyValuePair<string, object>> info = ds.Drawing.GetSelectedEntityInfo(x, y, unselect);
            // The engine's answer is raised to the entityClickEvent subscribers before it is
            // returned to the client.
            ds.OnEntityClick(info);
            return info;
        }
        public static List<KeyValuePair<string, object>> GetTooltipEntityInfo(string id, float x, float y)
        {
            return Drawing(id).GetTooltipEntityInfo(x, y);
        }
        public static EntityData GetEntityBox(string id, string handle)
        {
            return Drawing(id).ZoomToEntityByHandle(ParseHandle(handle));
        }
        public static EntityData ZoomToEntityByHandle(string id, string handle)
        {
            return Drawing(id).ZoomToEntityByHandle(ParseHandle(handle));
        }
        public static List<Dictionary<string, object>> GetEntities(string id)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            CADImage image = Image(id);
            // An engine without a CADImport picture gives an empty list instead of an error.
            if (image != null)
                foreach (CADEntity e in image.Converter.Entities)
                    res.Add(EntityInfo(e));
            return res;
        }
        public static List<Dictionary<string, object>> GetInserts(string id)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            CADImage image = Image(id);
            if (image != null)
                foreach (CADEntity e in image.Converter.Entities)
                    if (e.EntType == EntityType.Insert)
                    {
                        CADInsert ins = (CADInsert)e;
                        res.Add(new Dictionary<string, object>
                        {
                            { "handle", ins.Handle.ToString("X") },
                            { "block", ins.Block != null ? ins.Block.Name : null },
                            { "point", new double[] { ins.Point.X, ins.Point.Y, ins.Point.Z } }
                        });
                    }
            return res;
        }
        public static List<KeyValuePair<string, object>> SelectEntity(string id, string handle)
        {
            List<KeyValuePair<string, object>> res = new List<KeyValuePair<string, object>>();
            CADImage image = Image(id);
            // The handle is parsed before the engine check, so a malformed handle fails with any
            // engine.
            ulong h = ParseHandle(handle);
            if (image != null)
                foreach (CADEntity e in image.Converter.Entities)
                    if (e.Handle == h)
                    {
                        CADEntityCollection selection = new CADEntityCollection();
                        selection.Add(e);
                        // The previous selection is cleared, so only this entity stays selected,
                        // and the loop stops at the first entity with the handle.
                        image.Selector.ClearSelectCollection();
                        image.Selector.DoSelectEntities(selection);
                        // The dictionary's pairs become the answer, so an unknown handle gives an
                        // empty list.
                        res.AddRange(EntityInfo(e));
                        break;
                    }
            return res;
        }
        public static bool UnSelect(string id)
        {
            Drawing(id).UnSelect();
            return true;
        }
        public static bool MultiSelect(string id, string figure)
        {
            CADDrawing d = Drawing(id);
            // figure is the JSON of one JsonCADObject, turned into the polyline that MultiSelect
            // receives.
            d.MultiSelect(new SGXMLLWPolyline(new JavaScriptSerializer().Deserialize<JsonCADObject>(figure)));
            return true;
        }
        public static List<TextInfo> FindText(string id, string text, bool partial = false, bool caseSensitive = false)
        {
            CADDrawing d = Drawing(id);
            CADImage image = d.GetInstance() as CADImage;
            if (image == null)
                return d is ErrorView.ErrorDrawing ? new List<TextInfo>() : d.FindText(text, partial, caseSensitive);
            List<TextInfo> res = new List<TextInfo>();
            // The comparison is ordinal, without culture rules, and it ignores case unless
            // caseSensitive is set.
            StringComparison cmp = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (CADEntity e in image.Converter.Entities)
            {
                // Only CADText and CADMText entities give text here. Other entities give null and
                // are skipped.
                string s = e is CADText ? ((CADText)e).Text : e is CADMText ? ((CADMText)e).Text : null;
                // partial matches a substring, so "DOOR" finds "Main door 2" when case is ignored.
                // Otherwise the whole text has to match.
                if (s != null && (partial ? s.IndexOf(text, cmp) >= 0 : string.Equals(s, text, cmp)))
                {
                    // s is non-null only for the two text types, so e is one of them here and the
                    // cast holds.
                    DPoint p = e is CADText ? ((CADText)e).Point : ((CADMText)e).Point;
                    res.Add(new TextInfo(e.Handle, new FPoint(p.X, p.Y, p.Z), ToFRect(e.Box), s));
                }
            }
            return res;
        }
        public static ClientSnapData GetSnapData(string id, int x, int y, int w, int h)
        {
            // The snap search area is the whole w by h canvas, with the cursor at x, y.
            return Drawing(id).GetSnapData(new Rectangle(0, 0, w, h), new Point(x, y));
        }
        public static Dictionary<string, object> GetOptions(string id)
        {
            CADDrawing d = Drawing(id);
            // The init data is copied, or an empty dictionary is used when it is null. The three
            // options therefore overwrite keys of the same name without changing the drawing's own
            // dictionary.
            Dictionary<string, object> res = new Dictionary<string, object>(d.GetInitData() ?? new Dictionary<string, object>());
            // SnapFlags is sent as a uint, the same form that SetOptions parses.
            res["SnapFlags"] = (uint)d.SnapFlags;
            res["UseSaveView"] = d.UseSaveView;
            res["PrintQuality"] = d.PrintQuality;
            return res;
        }
        /// <summary>
        /// Options: SnapFlags (uint of ObjectSnapFlags), UseSaveView (bool), PrintQuality (double), ShowLineWeight (bool)
        /// </summary>
        public static bool SetOptions(string id, string name, string value)
        {
            CADDrawing d = Drawing(id);
            switch (name)
            {
                // SnapFlags is a decimal uint, the booleans are "true" or "false" in any case, and
                // PrintQuality uses '.' as the separator. Text that cannot be parsed throws from
                // Parse.
                case "SnapFlags": d.SnapFlags = (ObjectSnapFlags)uint.Parse(value, CultureInfo.InvariantCulture); break;
                case "UseSaveView": d.UseSaveView = bool.Parse(value); break;
                case "PrintQuality": d.PrintQuality = double.Parse(value, CultureInfo.InvariantCulture); break;
                case "ShowLineWeight": d.SetShowLineWeight(bool.Parse(value)); break;
                default: throw new EngineException("Unknown option \"" + name + "\"");
            }
            return true;
        }
        public static string SaveAsPDF(string id, int pgWidth, int pgHeight, int margin, int mode, string ext_opts = "{}")
        {
            // SaveAsPDF and PrintToPDF pass the same arguments, and neither one clips.
            return SavePdf(id, pgWidth, pgHeight, margin, mode, ext_opts, RectangleF.Empty);
        }
        public static string ClipRegionToPdf(string id, int pgWidth, int pgHeight, int margin, int mode, float left, float top, float right, float bottom, string ext_opts = "{}")
        {
            // FromLTRB turns the corners into a position and a size, so 10, 20, 110, 70 gives a
            // width of 100 and a height of 50.
            return SavePdf(id, pgWidth, pgHeight, margin, mode, ext_opts, RectangleF.FromLTRB(left, top, right, bottom));
        }
        public static string PrintToPDF(string id, int pgWidth, int pgHeight, int margin, int mode, string ext_opts = "{}")
        {
            return SavePdf(id, pgWidth, pgHeight, margin, mode, ext_opts, RectangleF.Empty);
        }
        public static string SaveAsDXF(string id)
        {
            CADDrawing d = Drawing(id);
            // The DXF export takes no options, and SaveAsDXF's bool tells Export whether it
            // succeeded.
            return Export(".dxf", d.SaveAsDXF);
        }
        public static int MergeAction(string id, string file, string name, double x, double y, double z, double sx, double sy, double sz, float rotation, string color = null)
        {
            DrawingState ds = State(id);
            // The other file is opened and registered as a drawing with its own id, and then it is
            // overlaid. The answer is the engine's result code.
            return ds.AddXRef(DrawingManager.Add(null, SourcePath(file)), name, new FPoint(x, y, z), new FPoint(sx, sy, sz), rotation, color);
        }
        public static string ProcessXML(string id, string xml)
        {
            // A null answer from the engine becomes an empty string.
            return Drawing(id).ProcessXML(xml) ?? string.Empty;
        }
        public static string SaveRedline(string id, string entities)
        {
            CADDrawing d = Drawing(id);
            // entities is a JSON array of JsonCADObject read into one entity set, and a null
            // answer becomes an empty string.
            return d.SaveRedline(new SGXMLEntitiesSet(new JavaScriptSerializer().Deserialize<JsonCADObject[]>(entities))) ?? string.Empty;
        }
    }
}
