using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Configuration;
using System.Web.Hosting;

namespace WebCAD
{
    /// <summary>
    /// The open drawings (id -> DrawingState) and the engine settings, read from the appSettings of Web.config:
    /// EngineType, DrawingsDir, TempDir, SHXSearchPaths, SHXDefaultFont, UseSHXFonts, CORSOrigins ("~/" paths are in the site)
    /// </summary>
    public static class DrawingManager
    {
        private static readonly Dictionary<string, DrawingState> drawings = new Dictionary<string, DrawingState>();
        private static readonly string engineName;
        private static string tempDir;
        private static string tempUrl;

        static DrawingManager()
        {
            engineName = Setting("EngineType", "CADNetEngine.CADNetDrawing, WebCAD");
            EngineType = Type.GetType(engineName, false);
            SourcesDir = MapPath(Setting("DrawingsDir", "~/drawings"));
            string temp = Setting("TempDir", "~/temp");
            TempDir = MapPath(temp);
            if (temp.StartsWith("~/"))
                tempUrl = temp.Substring(2).TrimEnd('/') + "/";
            SHXSearchPaths = MapPath(Setting("SHXSearchPaths", ""));
            SHXDefaultPath = SHXSearchPaths;
            SHXDefaultFont = Setting("SHXDefaultFont", "simplex.shx");
            UseSHXFonts = bool.Parse(Setting("UseSHXFonts", "true"));
            PrintQuality = 0.025;
            CORSOrigins = Setting("CORSOrigins", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Setting(string key, string def)
        {
            string value = WebConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? def : value;
        }
        private static string MapPath(string path)
        {
            if (!path.StartsWith("~"))
                return path;
            if (HostingEnvironment.IsHosted)
                return HostingEnvironment.MapPath(path);
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
        }

        public static Type EngineType { get; set; }
        /// <summary>
        /// Folder of the drawings the client may open by name (commands sources, source, jsapiopen)
        /// </summary>
        public static string SourcesDir { get; set; }
        /// <summary>
        /// Folder of exported files; when it is the site's own (from Web.config) the files are answered as URLs
        /// </summary>
        public static string TempDir
        {
            get { return tempDir; }
            set
            {
                tempDir = value;
                tempUrl = null;
            }
        }
        public static string SHXSearchPaths { get; set; }
        public static string SHXDefaultPath { get; set; }
        public static string SHXDefaultFont { get; set; }
        public static bool UseSHXFonts { get; set; }
        public static double PrintQuality { get; set; }
        /// <summary>
        /// Origins of other sites whose cross-origin requests (is_cross) may read the answers
        /// </summary>
        public static string[] CORSOrigins { get; set; }

        /// <summary>
        /// A new file name in TempDir with the extension ext; url is how the client reaches it
        /// </summary>
        internal static string NewTempFile(string ext, out string url)
        {
            Directory.CreateDirectory(TempDir);
            string name = Guid.NewGuid().ToString("N") + ext;
            url = tempUrl != null ? tempUrl + name : name;
            return Path.Combine(TempDir, name);
        }

        /// <summary>
        /// Opens a drawing with the engine of EngineType; when that fails, the drawing is an ErrorDrawing showing why
        /// </summary>
        public static DrawingState Add(Stream s, string file)
        {
            string id = Guid.NewGuid().ToString();
            CADDrawing drawing;
            try
            {
                drawing = CADDrawing.Create(EngineType, s, file, id, true);
                if (drawing == null)
                    throw new EngineException("The drawing engine \"" + engineName + "\" is not available");
            }
            catch (Exception ex)
            {
                drawing = new ErrorView.ErrorDrawing(s, file, id, true) { Error = ex };
            }
            DrawingState ds = new DrawingState(id, drawing);
            ds.DocumentName = Path.GetFileName(file);
            drawing.PrintQuality = PrintQuality;
            lock (drawings)
                drawings[id] = ds;
            return ds;
        }
        /// <summary>
        /// The drawing of id, or null if there is none
        /// </summary>
        public static DrawingState Get(string id)
        {
            DrawingState ds = null;
            if (id != null)
                lock (drawings)
                    drawings.TryGetValue(id, out ds);
            return ds;
        }
        /// <summary>
        /// Closes the drawing of id (if any)
        /// </summary>
        public static void Remove(string id)
        {
            DrawingState ds = Get(id);
            if (ds == null)
                return;
            lock (drawings)
                drawings.Remove(id);
            ds.Drawing.Dispose();
        }
    }
}
