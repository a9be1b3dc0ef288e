using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace CADImport
{
	/// <summary>
	/// SHX Font list with external fonts.
	/// </summary>
	[Serializable]
	public class SHXFontList : IDisposable
	{
		/// <summary>
		/// Splits on ';' and keeps each trimmed part that is an existing directory, with a trailing
		/// separator. For example, "C:\a; C:\b" gives "C:\a\" and "C:\b\". Searched and shape fonts
		/// are reset too.
		/// </summary>
		internal void SetSearchPath(string path)
		{
			searchedFonts.Clear();
			searchPath.Clear();
			shapeFonts = new ArrayList();
			string spath = path;
			string fpath = "";

			int end = spath.IndexOf(";");
			while (end != -1)
			{
				fpath = spath.Substring(0, end).Trim();
				if (Directory.Exists(fpath))
				{
					int p = fpath.Length - 1;
					if (fpath[p] != Path.DirectorySeparatorChar) fpath = fpath + Path.DirectorySeparatorChar;
					searchPath.Add(fpath);
				}
				spath = spath.Remove(0, end + 1);
				end = spath.IndexOf(";");
			}

			fpath = spath.Trim();

			if (fpath != "")
			{
				// A missing last directory is skipped like the others. The earlier entries stay.
				if (!Directory.Exists(fpath)) return;
				int p = fpath.Length - 1;
				if (fpath[p] != Path.DirectorySeparatorChar) fpath = fpath + Path.DirectorySeparatorChar;
				searchPath.Add(fpath);
			}
		}

		/// <summary>
		/// Path of file name in folder dir, name compared without case; null if there is none
		/// </summary>
		internal static string FindFile(string dir, string name)
		{
			// Backslashes are normalized for platforms with '/' separators. If the exact path does
			// not exist, the folder is scanned for a case-insensitive match, which serves
			// case-sensitive file systems.
			dir = dir.Replace('\\', Path.DirectorySeparatorChar);
			string path = Path.Combine(dir, name);
			if (File.Exists(path)) return path;
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase)) return file;
			return null;
		}

		/// <summary>
		/// Returns the first match in search path order. When nothing matches, or f is empty, f is
		/// returned unchanged.
		/// </summary>
		private string findFontFile(string f)
		{
			f.ToUpper();
			if (!String.IsNullOrEmpty(f))
			{
				for (int i = 0; i < searchPath.Count; i++)
				{
					string path = FindFile(searchPath[i], f);
					if (path != null) return path;
				}
			}
			return f;
		}

		internal void SetBigFontPath(string file)
		{
			string s = findFontFile(file);
			if (s != String.Empty) defaultBigFontPath = s;
		}

		internal void SetDefaultFontPath(string f)
		{
			string s = findFontFile(f);
			if (s != String.Empty) defaultFontPath = s;
		}

		private string defaultFontName;// default shx font name
		private string defaultBigFontPath;// default big shx font name
		private SHXFont defaultFont;// default shx font
		private string defaultFontPath;// default shx font filename
		private ArrayList fonts;// fonts
		private ArrayList shapeFonts;// shape fonts
		private CADCollection<TextStyle> styles;// styles
		private CADCollection<string> fontNames;// font names
		private CADCollection<string> searchPath;// font search path
		private Dictionary<string, int> searchedFonts;// searched fonts

		/// <summary>
		/// Get/set a list of SHX shape fonts.
		/// </summary>
		public ArrayList ShapeFonts
		{
			get { return shapeFonts; }
			set { shapeFonts = value; }
		}

		/// <summary>
		/// Get a default SHX font
		/// </summary>
		public SHXFont DefaultFont
		{
			get { return defaultFont; }
		}

		/// <summary>
		/// Get/set a default SHX font file path
		/// </summary>
		public string DefaultFontPath
		{
			get
			{
				// When no default path is set, it is resolved from defaultFontName in the first
				// search directory that holds it. The result is cached in defaultFontPath.
				if (defaultFontPath == null || defaultFontPath.Trim() == string.Empty)
				{
					if (searchPath.Count > 0)
					{
						for (int i = 0; i < searchPath.Count; i++)
						{
							if (FindFile(searchPath[i], defaultFontName) != null)
							{
								defaultFontPath = FindFile(searchPath[i], defaultFontName);
								break;
							}
						}
					}
				}
				return defaultFontPath;
			}
			set { defaultFontPath = value; }
		}

		/// <summary>
		/// Get a list of SHX fonts
		/// </summary>
		public ArrayList Fonts
		{
			get { return fonts; }
		}

		/// <summary>
		/// Get a list of SHX font names
		/// </summary>
		public CADCollection<string> FontNames
		{
			get { return fontNames; }
		}

		/// <summary>
		/// Get a list of styles
		/// </summary>
		public CADCollection<TextStyle> Styles
		{
			get { return styles; }
		}

		/// <summary>
		/// Get a SHX font search path
		/// </summary>
		public CADCollection<string> SearchPath
		{
			get { return searchPath; }
		}

		/// <summary>
		/// Get a list of searched fonts
		/// </summary>
		public Dictionary<string, int> SearchedFonts
		{
			get { return searchedFonts; }
		}

		/// <summary>
		/// Create a new SHX font list object
		/// </summary>
		public SHXFontList()
		{
			fonts = new ArrayList();
			styles = new CADCollection<TextStyle>();
			fontNames = new CADCollection<string>();
			searchPath = new CADCollection<string>();
			searchedFonts = new Dictionary<string, int>();
			defaultFontName = "";
			defaultFontPath = "";
			return;
		}

		/// <summary>
		/// Add a new text style to styles
		/// </summary>
		/// <param name="aName">Text style name</param>
		/// <param name="aFontName">Main SHX font filename</param>
		/// <param name="aBigFontName">Big font filename</param>
		/// <param name="aVertical">&gt; 0 if text is vertical</param>
		/// <param name="aUpSideDown">&gt; 0 if text is upside down</param>
		/// <param name="aBackwards">&gt; 0 if text is backwards</param>
		/// <param name="aObliqueAngle">Text oblique angle, radians</param>
		/// <param name="aWidth">Text width factor</param>
		public TextStyle AddStyle(string aName, string aFontName, string aBigFontName, 
			bool aVertical, bool aUpSideDown, bool aBackwards, double aObliqueAngle, double aWidth)
		{
			SHXFont currentFont = null;

			TextStyle newStyle = new TextStyle();
			newStyle.name = aName.ToUpper();
			newStyle.vertical = aVertical;
			newStyle.upSideDown = aUpSideDown;
			newStyle.backwards = aBackwards;
			newStyle.obliqueAngle = aObliqueAngle;
			newStyle.width = aWidth;

			string fontName = aFontName;
			// The ".SHX" check ignores case, so "txt" becomes "txt.SHX" and "txt.shx" is left as
			// is.
			if (fontName.ToUpper().IndexOf(".SHX") == -1) fontName += ".SHX";

			int ii = 0;
			//if we have font in the search path
			//cycle in all shx dirs and search for the font file
			for (; ii < searchPath.Count; ii++)
			{
				// Any directory part before the last backslash is dropped, so only the search path
				// decides where the file is found.
				if (fontName.IndexOf('\\') > -1)
				{
					fontName = fontName.Substring(fontName.LastIndexOf('\\') + 1);
				}
				string fontfilepath = FindFile(SearchPath[ii], fontName);

				newStyle.fontExists = fontfilepath != null;
				if (newStyle.fontExists)
				{					
					newStyle.fontPath = fontfilepath;
					break;
				}
			}
			if (!newStyle.fontExists)
			{
				// If no search directory holds the font, the default font path is used instead.
				newStyle.fontPath = DefaultFontPath;
			}

			ii = fonts.IndexOf(aName);
			if (ii != -1) newStyle.fontIndex = ii;
			else
			{
				currentFont = new SHXFont(newStyle.fontPath);
				currentFont.Load();
				newStyle.bxq = currentFont.isNormal;
				// fontIndex and bigFontIndex are positions in Fonts. fontNames gets one entry for
				// each loaded font, in step with fonts.
				newStyle.fontIndex = fonts.Add(currentFont);
				fontNames.Add(newStyle.fontPath);
			}
			if (aName == string.Empty)
			{
				if (currentFont == null || currentFont.IsIndexed)
				{
					if (ShapeFonts.IndexOf(aFontName) < 0) ShapeFonts.Add(currentFont);
				}
			}

			fontName = aBigFontName;
			// An empty big font name means no big font: the index is -1 and the path is empty.
			if (fontName == "")
			{
				newStyle.bigFontIndex = -1;
				newStyle.bigFontPath = "";
			}
			else
			{
				if (fontName.ToUpper().IndexOf(".SHX") == -1) fontName += ".SHX";

				int jj = 0;
				for (; jj < searchPath.Count; jj++)
				{
					newStyle.bigFontPath = FindFile(searchPath[jj], fontName);
					newStyle.fontExists = newStyle.bigFontPath != null;
					if (newStyle.fontExists)
					{
						break;
					}
				}
				if (!newStyle.fontExists)
				{
					// The fallback path is the one set by SetBigFontPath.
					newStyle.bigFontPath = defaultBigFontPath;
				}

				jj = fonts.IndexOf(aBigFontName);
				if (jj != -1) newStyle.bigFontIndex = jj;
				else
				{
					currentFont = new SHXFont(newStyle.bigFontPath);
					currentFont.Load();
					newStyle.bigFontIndex = fonts.Add(currentFont);
					fontNames.Add(aBigFontName);
				}
			}
			if (aName == string.Empty)
			{
				if (currentFont == null || currentFont.IsIndexed)
				{
					if (shapeFonts.IndexOf(aFontName) < 0) shapeFonts.Add(currentFont);
				}
			}
			styles.Add(newStyle);
			return newStyle;
		}

		/// <summary>
		/// Release the fonts, styles and search paths
		/// </summary>
		public void Dispose()
		{
			// Disposes every font in fonts and shapeFonts, then sets all collections to null. The
			// list cannot be used after this.
			CADConst.DisposeObject(defaultFont);
			defaultFont = null;
			defaultFontName = null;
			defaultFontPath = null;
			if (fonts != null)
			{
				for (int i = 0; i < fonts.Count; i++)
				{
					if (fonts[i] is IDisposable) (fonts[i] as IDisposable).Dispose();
				}
				fonts.Clear();
			}
			fonts = null;
			if (shapeFonts != null)
			{
				for (int i = 0; i < shapeFonts.Count; i++)
				{
					if (shapeFonts[i] is IDisposable) (shapeFonts[i] as IDisposable).Dispose();
				}
				shapeFonts.Clear();
			}
			shapeFonts = null;
			CADConst.DisposeObject(styles);
			CADConst.DisposeObject(fontNames);
			CADConst.DisposeObject(searchPath);
			styles = null;
			fontNames = null;
			searchPath = null;
			searchedFonts = null;
		}
	}

	/// <summary>
	/// SHX Font vertex structure
	/// </summary>
	[Serializable]
	internal struct SHXVertex
	{
		/// <summary>
		/// Position property (compatibility)
		/// </summary>
		public double x { get { return pos.X; } set { pos.X = value; } }
		/// <summary>
		/// Position property (compatibility)
		/// </summary>
		public double y { get { return pos.Y; } set { pos.Y = value; } }

		/// <summary>
		/// Vertex position
		/// </summary>
		public CAD2DPoint pos;

		/// <summary>
		/// Vertex bulge
		/// </summary>
		public double bulge;

		/// <summary>
		/// A flag that show if pen is down
		/// </summary>
		public bool penDown;
	}
}
