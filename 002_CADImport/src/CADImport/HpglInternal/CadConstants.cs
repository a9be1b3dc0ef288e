/*
 * Shared constants for HPGL import: default page size, pen and step limits, separator characters,
 * PJL keywords, dash patterns and several color palettes. The static constructor fills
 * LineTypeBase before any member of this class is used.
 */
using System;
using System.Drawing;
using CADImport;
namespace CADImport.HpglInternal {
	internal abstract class CadConstants {
		/// <summary>
		/// UpdatePaperSize compares paperPoint against these defaults to tell whether a page size
		/// was actually set.
		/// </summary>
		public const double defPageWidth = 8128d;
		public const double defPageHeight = 10160d;
		public const int hpMaxPens = 256;
		public const int HPGLSteps = 1016;
		public const char EscapeChar = (char)27;
		public const char FieldSeparator = '@';
		public const char StatementSeparator = ';';
		public const int maxBitmapSize = 3000;
		
		public static readonly String[] SectionName = new String[8] {
			"TABLES",
			"BLOCKS",
			"ENTITIES",
			"LTYPE",
			"LAYERS",
			"STYLE",
			"DIMSTYLE",
			"BLOCK_RECORD"
		};
			
		/// <summary>
		/// Holds 17 dash patterns in which a positive value is a dash, a negative value a gap and
		/// zero a dot. HpglConverter.InitLTypes multiplies each entry by 10.
		/// </summary>
		public static readonly float[][] LineTypeBase = new float[17][];
		
		static CadConstants() {
			LineTypeBase[0] = new float[8] {0.25f, -0.1f, 0f, -0.1f, 0.1f, -0.1f, 0f, -0.1f};
			LineTypeBase[1] = new float[6] {0.35f, -0.1f, 0f, -0.1f, 0f, -0.1f};
			LineTypeBase[2] = new float[6] {0.25f, -0.1f, 0.1f, -0.1f, 0.1f, -0.1f};
			LineTypeBase[3] = new float[4] {0.35f, -0.1f, 0.1f, -0.1f};
			LineTypeBase[4] = new float[4] {0.4f, -0.1f, 0f, -0.1f};
			LineTypeBase[5] = new float[2] {0.35f, -0.3f};
			LineTypeBase[6] = new float[2] {0.25f, -0.5f};
			// Entries 7, 8 and 9 have the same pattern, a dot followed by a gap of 1.
			LineTypeBase[7] = new float[2] {0f, -1f};
			LineTypeBase[8] = new float[2] {0f, -1f};
			LineTypeBase[9] = new float[2] {0f, -1f};
			LineTypeBase[10] = new float[2] {0.5f, -0.5f};
			LineTypeBase[11] = new float[2] {0.7f, -0.3f};
			LineTypeBase[12] = new float[4] {0.8f, -0.1f, 0f, -0.1f};
			LineTypeBase[13] = new float[4] {0.7f, -0.1f, 0.1f, -0.1f};
			LineTypeBase[14] = new float[6] {0.5f, -0.1f, 0.1f, -0.1f, 0.1f, -0.1f};
			LineTypeBase[15] = new float[6] {0.7f, -0.1f, 0f, -0.1f, 0f, -0.1f};
			LineTypeBase[16] = new float[8] {0.5f, -0.1f, 0f, -0.1f, 0.1f, -0.1f, 0f, -0.1f};
		}
		
		/// <summary>
		/// The first test matches 'A' through 'Z', and the second matches 'a' through 'z'. When j
		/// is true only uppercase counts, so 'b' returns false with j true and true with j false.
		/// </summary>
		internal static bool IsAsciiLetter(char i, bool j) {
			bool k = i > '@' && i < '[';
			return j ? k : (k || i > '`' && i < '{');
		}
		
		public static readonly char[] symbs2 = {';', EscapeChar, '\0'};
		public static readonly char[] symbs3 = {';', EscapeChar, ' ', ','};
		
		public static readonly String[] PJLsConst = new String[6] {"PAPERWIDTH", "PAPERLENGTH", "RESOLUTION", "LANGUAGE", "RENDERMODE", "EOJ"};
		
		public static readonly System.Type[] TextClasses = new System.Type[2] {typeof(CADText), typeof(CADMText)};
		
		/// <summary>
		/// Each CmyPalette color appears twice here, so index i gives the same color as
		/// CmyPalette[i / 2].
		/// </summary>
		public static readonly Color[] KcmyPalette = new Color[16] {
			Color.White, Color.White, Color.Aqua, Color.Aqua,
			Color.Fuchsia, Color.Fuchsia, Color.Blue, Color.Blue,
			Color.Yellow, Color.Yellow, Color.Lime, Color.Lime,
			Color.Red, Color.Red, CADConst.clNone, CADConst.clNone};
		
		/// <summary>
		/// This is the subtractive mirror of RGB, with bit 0 for cyan, bit 1 for magenta and bit 2
		/// for yellow. For example, 3 gives Blue, and 7 gives clNone.
		/// </summary>
		public static readonly Color[] CmyPalette = new Color[8] {
			Color.White, Color.Aqua, Color.Fuchsia, Color.Blue,
			Color.Yellow, Color.Lime, Color.Red, CADConst.clNone};
		
		public static readonly Color[] KPalette = new Color[2] {Color.White, CADConst.clNone};
		
		/// <summary>
		/// The index works as a bit mask, with bit 0 for red, bit 1 for green and bit 2 for blue.
		/// For example, 3 gives Yellow, 6 gives Aqua, 7 gives White and 0 gives clNone.
		/// </summary>
		public static readonly Color[] RGB = new Color[8] {
			CADConst.clNone, Color.Red,
			Color.Lime, Color.Yellow,
			Color.Blue, Color.Fuchsia,
			Color.Aqua, Color.White};
		
		public static readonly Color[] StandardPalette = new Color[8] {
			Color.Black, Color.Blue, Color.Lime, Color.Aqua, Color.Red,
			Color.Purple, Color.Yellow, Color.White};
			
		public static readonly byte[] BitsPerPixel = new byte[9] {
			1,
			1,
			4,
			 8,
			16,
			16,
			24,
			32,
			32
		};
	}
}
