using System.IO;
using System.Net;
using OpenGL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CADImport
{
	/// <summary>
	/// Stateless geometry helpers; every member is static and the class is abstract, so it is never
	/// instantiated.
	/// </summary>
	public abstract class CADMath
	{
		/// <summary>
		/// Default tolerance for CrossPoints2D and for the boa(double, double) comparison in
		/// CADConst.
		/// </summary>
		public const double accuracy = 1E-06;

		/// <summary>
		/// Equals 1/64. DoNewAutoCADAxes uses it to decide whether a normal lies close enough to
		/// the Z axis that world Y must be used instead of world Z.
		/// </summary>
		public const double one_64 = 0.015625;

		public static double Sqr(double X)
		{
			return X * X;
		}

		/// <summary>
		/// Degrees to radians, e.g. 90 gives π/2 (about 1.5708).
		/// </summary>
		public static double Radian(double Angle)
		{
			return Angle * Math.PI / 180.0;
		}

		public static void SwapDouble(ref double A, ref double B)
		{
			double num = A;
			A = B;
			B = num;
		}

		/// <summary>
		/// The angle is in degrees, measured counterclockwise from +X in the XY plane, and Z is
		/// taken from the center. Example: center (0,0,5), radius 2, angle 90 gives about (0, 2,
		/// 5); X is about 1.2e-16, not exactly 0.
		/// </summary>
		public static DPoint GetPointOnCircle(DPoint center, double radius, double angle)
		{
			double num = Radian(angle);
			double num2 = Math.Sin(num);
			double num3 = Math.Cos(num);
			DPoint result = new DPoint(center.X + radius * num3, center.Y + radius * num2,center.Z);
			return result;
		}

		/// <summary>
		/// Reads Data as a row-vector layout, with translation in Data[12] and Data[13]. Only x and
		/// y are produced; the Z result is never computed.
		/// </summary>
		internal static void TransformPoint(DPoint point, CADMatrix matrix, ref double x, ref double y)
		{
			x = point.X * matrix.Data[0] + point.Y * matrix.Data[4] + point.Z * matrix.Data[8] + matrix.Data[12];
			y = point.X * matrix.Data[1] + point.Y * matrix.Data[5] + point.Z * matrix.Data[9] + matrix.Data[13];
		}


		/// <summary>
		/// Same as TransformPoint but for a planar point, so the Z row (Data[8], Data[9]) does not
		/// contribute.
		/// </summary>
		internal static void TransformPoint2D(CAD2DPoint point, CADMatrix matrix, ref double x, ref double y)
		{
			x = point.X * matrix.Data[0] + point.Y * matrix.Data[4] + matrix.Data[12];
			y = point.X * matrix.Data[1] + point.Y * matrix.Data[5] + matrix.Data[13];
		}

		/// <summary>
		/// Uses the [row, col] indexer with translation in row 3. This is the layout
		/// SetMatrixColumn and GetViewTwistMatrix write.
		/// </summary>
		internal static void TransformPoint3D(DPoint point, CADMatrix matrix, ref double x, ref double y, ref double z)
		{
			x = point.X * matrix[0, 0] + point.Y * matrix[1, 0] + point.Z * matrix[2, 0] + matrix[3, 0];
			y = point.X * matrix[0, 1] + point.Y * matrix[1, 1] + point.Z * matrix[2, 1] + matrix[3, 1];
			z = point.X * matrix[0, 2] + point.Y * matrix[1, 2] + point.Z * matrix[2, 2] + matrix[3, 2];
		}

		/// <summary>
		/// Returns 0 when the lines are parallel, 1 when the infinite lines cross outside at least
		/// one segment, 2 when the crossing lies on both segments, and -1 on an exception. P stays
		/// DPoint.Empty for 0 and gets only X and Y otherwise. Passing Accuracy = 0 selects the
		/// default 1e-6.
		/// </summary>
		public static int CrossPoints2D(DPoint A, DPoint B, DPoint C, DPoint D, ref DPoint P, double Accuracy = 0.0)
		{
			double num = 0.0;
			num = Accuracy;
			if (num == 0.0)
			{
				num = accuracy;
			}
			P = DPoint.Empty;
			try
			{
				int result = 0;
				double num3 = B.X - A.X;
				double num4 = B.Y - A.Y;
				double num5 = D.X - C.X;
				double num6 = D.Y - C.Y;
				// Cross product of the two directions. Only an exact zero counts as parallel, so
				// nearly parallel lines still return 1 or 2 with a far-away P.
				double num7 = num3 * num6 - num4 * num5;
				if (num7 != 0.0)
				{
					result = 1;
					double num8 = A.X - C.X;
					double num9 = A.Y - C.Y;
					// Parameter along AB: 0 at A, 1 at B. The tolerance applies to this parameter,
					// not to a distance, so the slack scales with segment length. Example: A(0,0)
					// B(2,0), C(1,-1) D(1,1): num7 = 4, num10 = 0.5, num11 = 0.5, P = (1,0),
					// result 2.
					double num10 = (num9 * num5 - num8 * num6) / num7;
					if (num10 >= 0.0 - num && num10 <= 1.0 + num)
					{
						// Parameter along CD. It is tested only when the AB parameter already lies
						// in range.
						double num11 = (num9 * num3 - num8 * num4) / num7;
						if (num11 >= 0.0 - num && num11 <= 1.0 + num)
						{
							result = 2;
						}
					}
					P.X = A.X + num10 * num3;
					P.Y = A.Y + num10 * num4;
				}
				return result;
			}
			catch
			{
				// Callers that test "> 0" or "== 2" treat -1 as no intersection.
				return -1;
			}
		}
	}

	/// <summary>
	/// Conversions between world coordinates and the object system defined by an extrusion (normal)
	/// vector.
	/// </summary>
	public class CADExtrusion
	{
        /// <summary>
        /// Unit vector in the direction of P. A zero vector gives NaN components because 1/0 is
        /// infinity and 0 * infinity is NaN.
        /// </summary>
        public static DPoint Ort(DPoint P)
        {
            double num = 1.0 / Math.Sqrt(P.X * P.X + P.Y * P.Y + P.Z * P.Z);
            DPoint result = new DPoint(P.X * num, P.Y * num, P.Z * num);
            return result;
        }

        /// <summary>
        /// Dots P with the axes built from N, which takes world coordinates into the N-based
        /// system. DoExtrusion applies the inverse.
        /// </summary>
        public static void DoPreExtrusion(ref DPoint P, DPoint N)
        {
            DPoint newPoint = new DPoint(0.0, 0.0, 0.0);
            DPoint UX = default(DPoint);
            DPoint UY = default(DPoint);
            DPoint UZ = default(DPoint);
            DoNewAutoCADAxes(N, ref UX, ref UY, ref UZ);
            newPoint.X = (P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z);
            newPoint.Y = (P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z);
            newPoint.Z = (P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z);
            P = newPoint;
        }

        /// <summary>
        /// Builds orthonormal axes for normal V. UX is the reference axis crossed with V; the
        /// reference is world Y when V is within 1/64 of the Z axis in X and Y, otherwise world Z,
        /// which keeps the cross product from nearly vanishing. Example: V = (0,0,1) gives UX =
        /// (1,0,0), UY = (0,1,0), UZ = (0,0,1).
        /// </summary>
        public static void DoNewAutoCADAxes(DPoint V, ref DPoint UX, ref DPoint UY, ref DPoint UZ)
        {
            if (Math.Abs(V.X) < CADMath.one_64 && Math.Abs(V.Y) < CADMath.one_64)
            {
                UX = Ort(Vector(new DPoint(0.0, 1.0, 0.0), V));
            }
            else
            {
                UX = Ort(Vector(new DPoint(0.0, 0.0, 1.0), V));
            }
            UY = Ort(Vector(V, UX));
            UZ = Ort(V);
        }

        /// <summary>
        /// An empty normal falls back to +Z, so the result is the point itself.
        /// </summary>
        public static void DoExtrusion(ref DPoint P, DPoint N)
        {
            if (N == DPoint.Empty)
            {
                N = new DPoint(0.0, 0.0, 1.0);
            }
            DPoint newPoint = new DPoint(0.0, 0.0, 0.0);
            DPoint UX = new DPoint(1.0, 0.0, 0.0);
            // Taking the world unit vectors through DoPreExtrusion yields the columns of the
            // object-to-world matrix. Dotting P with them undoes DoPreExtrusion.
            DoPreExtrusion(ref UX, N);
            DPoint UY = new DPoint(0.0, 1.0, 0.0);
            DoPreExtrusion(ref UY, N);
            DPoint UZ = new DPoint(0.0, 0.0, 1.0);
            DoPreExtrusion(ref UZ, N);
            UX = Ort(UX);
            UY = Ort(UY);
            UZ = Ort(UZ);
            newPoint.X = (P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z);
            newPoint.Y = (P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z);
            newPoint.Z = (P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z);
            P = newPoint;
        }

        /// <summary>
        /// Cross product P1 × P2. Example: (1,0,0) × (0,1,0) = (0,0,1).
        /// </summary>
        public static DPoint Vector(DPoint P1, DPoint P2)
        {
            return new DPoint(P1.Y * P2.Z - P1.Z * P2.Y, P1.Z * P2.X - P1.X * P2.Z, P1.X * P2.Y - P1.Y * P2.X);
        }

        private static DPoint Negate(DPoint point)
        {
            return new DPoint(-point.X, -point.Y, -point.Z);
        }
  
        /// <summary>
        /// Writes the vector down column index of the layout TransformPoint reads. The row-3 slot
        /// is zeroed so the column adds no translation; Data[15] is left as the constructor set it.
        /// </summary>
        private static void SetMatrixColumn(int index, DPoint vector, ref CADMatrix matrix)
        {
            matrix.Data[index] = vector.X;
            matrix.Data[4 + index] = vector.Y;
            matrix.Data[8 + index] = vector.Z;
            matrix.Data[12 + index] = 0.0;
        }


        /// <summary>
        /// The columns come from the world unit vectors taken through DoPreExtrusion, so
        /// TransformPoint with this matrix maps object points to world, like DoExtrusion. A zero
        /// Angle returns without a rotation. Otherwise the Z rotation is combined as rotation *
        /// matrix, and the order matters because matrix products do not commute.
        /// </summary>
        public static CADMatrix MatFromExtr(DPoint P, float Angle)
        {
            if (P == DPoint.Empty)
            {
                P = new DPoint(0.0, 0.0, 1.0);
            }
            CADMatrix matrix = new CADMatrix();
            DPoint ort = Ort(P);
            DPoint UX = new DPoint(1.0, 0.0, 0.0);
            DPoint UY = new DPoint(0.0, 1.0, 0.0);
            DPoint UZ = new DPoint(0.0, 0.0, 1.0);
            DoPreExtrusion(ref UX, ort);
            DoPreExtrusion(ref UY, ort);
            DoPreExtrusion(ref UZ, ort);
            SetMatrixColumn(0, UX, ref matrix);
            SetMatrixColumn(1, UY, ref matrix);
            SetMatrixColumn(2, UZ, ref matrix);
            if (Angle == 0f)
            {
                return matrix;
            }
            CADMatrix rotation = new CADMatrix(Axes.Z, Angle);
            return (rotation * matrix);
        }

        /// <summary>
        /// Rotates APoint about an axis through the origin by AAngle radians, counterclockwise when
        /// seen from the axis tip. The axis need not be unit length. A zero axis, or an angle below
        /// 1e-6, returns the point unchanged. Example: (1,0,0) about (0,0,1) by π/2 gives about
        /// (0,1,0).
        /// </summary>
        public static DPoint TurnAroundOfVector(DPoint APoint, DPoint AVect, double AAngle)
        {
            DPoint result = APoint;
            if (Math.Abs(AAngle) < 1e-006)
            {
                return result;
            }
            double x = AVect.X;
            double y = AVect.Y;
            double z = AVect.Z;
            double num5 = APoint.X;
            double num6 = APoint.Y;
            double num7 = APoint.Z;
            float num8 = (float)Math.Cos(AAngle);
            float num9 = (float)Math.Sin(AAngle);
            double num10 = ((x * x) + (z * z)) + (y * y);
            if (num10 == 0.0)
            {
                return result;
            }
            if (num10 != 1.0)
            {
                num10 = (float)Math.Sqrt(num10);
                x /= num10;
                y /= num10;
                z /= num10;
            }
            result.X = ((num5 * (((x * x) * (1.0 - num8)) + num8)) + (num6 * (((x * y) * (1.0 - num8)) - (z * num9)))) + (num7 * (((x * z) * (1.0 - num8)) + (y * num9)));
            result.Y = ((num5 * (((x * y) * (1.0 - num8)) + (z * num9))) + (num6 * (((y * y) * (1.0 - num8)) + num8))) + (num7 * (((y * z) * (1.0 - num8)) - (x * num9)));
            result.Z = ((num5 * (((x * z) * (1.0 - num8)) - (y * num9))) + (num6 * (((y * z) * (1.0 - num8)) + (x * num9)))) + (num7 * (((z * z) * (1.0 - num8)) + num8));
            return result;
        }

        /// <summary>
        /// The twist angle is in degrees and is applied negated to the X and Y axes about the view
        /// direction. The three axes go into columns 0 to 2; row 3 and column 3 stay as IdentityMat
        /// set them.
        /// </summary>
        public static CADMatrix GetViewTwistMatrix(DPoint ADirect, float AAngle)
        {
            CADMatrix result = new CADMatrix();
            result.IdentityMat();
            DPoint ort = default(DPoint);
            DPoint ort2 = default(DPoint);
            DPoint ort3 = default(DPoint);
            DoNewAutoCADAxes(ADirect, ref ort, ref ort2, ref ort3);
            ort = TurnAroundOfVector(ort, ort3, -CADMath.Radian(AAngle));
            ort2 = TurnAroundOfVector(ort2, ort3, -CADMath.Radian(AAngle));
            result[0, 0] = ort.X;
            result[1, 0] = ort.Y;
            result[2, 0] = ort.Z;
            result[0, 1] = ort2.X;
            result[1, 1] = ort2.Y;
            result[2, 1] = ort2.Z;
            result[0, 2] = ort3.X;
            result[1, 2] = ort3.Y;
            result[2, 2] = ort3.Z;
            return result;
        }

        public static DPoint Reverse(DPoint P)
        {
            return new DPoint(-P.X, -P.Y, -P.Z);
        }
	}

	/// <summary>
	/// Константы и общие функции библиотеки
	/// </summary>
	public static class CADConst
	{
		/// <summary>Цвет "по слою" (ACI 256)</summary>
		public static readonly Color clByLayer = Color.FromArgb(0x01, 0x00, 0x01, 0x00);

		/// <summary>Цвет "по блоку" (ACI 0)</summary>
		public static readonly Color clByBlock = Color.FromArgb(0x01, 0x00, 0x00, 0x01);

		/// <summary>Цвет не задан</summary>
		public static readonly Color clNone = Color.FromArgb(0x01, 0x01, 0x00, 0x00);

		/// <summary>Цвет по умолчанию (цвет пера рисовальщика)</summary>
		public static readonly Color defaultColor = Color.FromArgb(0x01, 0x01, 0x01, 0x01);

		public const string StrByLayer = "BYLAYER";
		public const string StrByBlock = "BYBLOCK";
		public const string StrContinuous = "CONTINUOUS";
		public const string ByBlockName = "ByBlock";
		public const string ContinuousName = "Continuous";
		public const string DefaultLTypeName = StrByLayer;
		public const string StrStandart = "STANDARD";
		public const string DefaultStyleName = StrStandart;
		public const string StrSPACE = "*MODEL_SPACE";
		public const string StrPSPACE = "*PAPER_SPACE";
		public const string DefaultLayoutName = "Layout1";
		public const string MTextAppName = "ACAD_MTEXT";

		/// <summary>Стиль текста и размеров по умолчанию</summary>
		internal const string bmo = StrStandart;
		/// <summary>Префикс имен блоков размеров</summary>
		internal const string bmp = "*D";
		internal const string bmr = StrSPACE;
		internal const string bmt = StrPSPACE;
		/// <summary>Слой определяющих точек размеров</summary>
		internal const string bmu = "DEFPOINTS";
		/// <summary>Блок засечки размера</summary>
		internal const string bmy = "_DIMTICK";
		/// <summary>Блок стрелки с выносной линией</summary>
		internal const string Z = "_ARROWLINE";
		/// <summary>Блок залитой стрелки</summary>
		internal const string z = "_CLOSEDFILLED";
		/// <summary>Имя активного видового экрана</summary>
		internal const string T = "*ACTIVE";
		/// <summary>Тип линии элемента мультилинии "по слою"</summary>
		internal const string t = StrByLayer;
		/// <summary>Приложение расширенных данных видового экрана</summary>
		internal const string u = "ACAD";
		/// <summary>Маркер подкласса параметров печати листа</summary>
		internal const string y = "AcDbPlotSettings";
		/// <summary>Запись вершины ACIS</summary>
		internal const string Y = "vertex";

		/// <summary>Имена блоков стрелок (индекс = тип стрелки)</summary>
		public static readonly string[] BlockNames = { "_CLOSEDFILLED", "_CLOSEDBLANK", "_CLOSED", "_DOT", "_ARCHTICK", "_OBLIQUE", "_OPEN", "_ORIGIN", "_ORIGIN2", "_OPEN90", "_OPEN30", "_DOTSMALL", "_DOTBLANK", "_SMALL", "_BOXBLANK", "_BOXFILLED", "_DATUMBLANK", "_DATUMFILLED", "_INTEGRAL", "_NONE" };
		/// <summary>
		/// Both properties return the same array instance as BlockNames, so a change to an element
		/// through any of them shows in all.
		/// </summary>
		internal static string[] bnd => BlockNames;
		public static string[] cArrowBlocks => BlockNames;

		/// <summary>Текст символа диаметра шрифта GDT и его юникод</summary>
		internal const string bng = "n";
		internal const string bnh = "\u2300";
		internal const string bni = "gdt";
		/// <summary>Символ табуляции MTEXT, выравниваемой по правому краю</summary>
		internal const string bkl = "\u0001";
		/// <summary>Удаляемый из MTEXT символ</summary>
		internal const string bkq = "\r";

		/// <summary>Число знаков округления координат</summary>
		public const int bkk = 4;
		public const int Precision = bkk;
		public const int LUPrec = 4;
		/// <summary>Миллиметров в дюйме</summary>
		public const double bmj = 25.4;
		/// <summary>
		/// Holds 25.4, the same value as bmj, as a float.
		/// </summary>
		public const float dpmm = 25.4f;
		public const double MaxDouble = double.MaxValue;

		/// <summary>Формат чисел с десятичной точкой</summary>
		public static readonly NumberFormatInfo bno = new NumberFormatInfo { NumberDecimalSeparator = "." };
		/// <summary>
		/// All four properties return the single bno instance. A NumberFormatInfo built with new is
		/// invariant apart from the separator and is not read-only, so a change through any alias
		/// affects every caller.
		/// </summary>
		public static NumberFormatInfo FmtDouble => bno;
		public static NumberFormatInfo FmtInfo => bno;
		public static NumberFormatInfo Format => bno;
		public static IFormatProvider FormatProvider => bno;

		/// <summary>Однобайтовая кодировка символов SHX шрифтов</summary>
		public static readonly Encoding unicode = Encoding.GetEncoding(1252);

		/// <summary>Кодовая страница последнего прочитанного чертежа</summary>
		public static ushort CodePage;

		/// <summary>Кодовые страницы больших SHX шрифтов</summary>
		public static readonly Dictionary<string, int> BigFontCodePages = new Dictionary<string, int>
		{
			{ "bigfont.shx", 932 }, { "extfont.shx", 932 }, { "extfont2.shx", 932 }, { "chineset.shx", 950 }, { "gbcbig.shx", 936 },
			{ "hztxt.shx", 936 }, { "whgtxt.shx", 949 }, { "whgdtxt.shx", 949 }, { "whtgtxt.shx", 949 }, { "whtmtxt.shx", 949 }
		};

		/// <summary>Параметры шрифтов для новых конвертеров</summary>
		public static FontsParameters DefaultSHXParameters = new FontsParameters();

		private static SortedList fontTable;
		private static Graphics graph;

		/// <summary>Установленные шрифты: имя в верхнем регистре - FontFamily</summary>
		internal static SortedList bnt
		{
			get
			{
				// The table is filled in a local and assigned only when complete, so a reader
				// never sees a partly filled list. The indexer overwrites on a duplicate
				// upper-case name, where Add would throw.
				if (fontTable == null)
				{
					SortedList list = new SortedList();
					foreach (FontFamily f in FontFamily.Families)
						list[f.Name.ToUpper()] = f;
					fontTable = list;
				}
				return fontTable;
			}
		}

		/// <summary>Контекст рисования для измерений</summary>
		public static Graphics Graph
		{
			get
			{
				// The 1×1 bitmap exists only to supply a Graphics for text measurement.
				if (graph == null)
					graph = Graphics.FromImage(new Bitmap(1, 1));
				return graph;
			}
		}

		/// <summary>Цвет по индексу AutoCAD (ACI): 0 - по блоку, 256 - по слою, 1..255 - палитра</summary>
		public static Color IntToArgb(int index)
		{
			// A negative index, the DXF form for a layer that is off, gets the colour of its
			// absolute value.
			if (index < 0)
				index = -index;
			if (index == 0)
				return clByBlock;
			if (index == 256)
				return clByLayer;
			// Values above 256 are packed 0xRRGGBB true colours, e.g. 0x00FF00 (65280) gives
			// (0,255,0), always fully opaque.
			if (index > 256)
				return Color.FromArgb(255, (index >> 16) & 255, (index >> 8) & 255, index & 255);
			switch (index)
			{
				case 1: return Color.FromArgb(255, 0, 0);
				case 2: return Color.FromArgb(255, 255, 0);
				case 3: return Color.FromArgb(0, 255, 0);
				case 4: return Color.FromArgb(0, 255, 255);
				case 5: return Color.FromArgb(0, 0, 255);
				case 6: return Color.FromArgb(255, 0, 255);
				case 7: return Color.FromArgb(255, 255, 255);
				case 8: return Color.FromArgb(128, 128, 128);
				case 9: return Color.FromArgb(192, 192, 192);
			}
			// 250 to 255 form a grey ramp: 250 gives 51, 252 gives 132, 255 gives 255.
			if (index >= 250)
			{
				int g = (int)(51 + 204 * (index - 250) / 5.0);
				return Color.FromArgb(g, g, g);
			}
			// 10..249: 24 оттенка через 15 градусов, 5 яркостей, четные - насыщенные, нечетные - бледные
			int[] levels = { 255, 204, 153, 127, 76 };
			// The last digit picks brightness (v / 2 indexes the five levels) and saturation (odd
			// digits raise min to half of max). The tens pick a hue in 15-degree steps, so 240 to
			// 249 reach sector 5 and sector never exceeds 5. Example: 30 gives hue 0.5, sector 0,
			// up 127, so (255,127,0); 11 gives (255,127,127).
			int v = index % 10;
			double max = levels[v / 2];
			double min = (v & 1) == 0 ? 0 : Math.Floor(max / 2);
			double hue = (index / 10 - 1) * 15 / 60.0;
			int sector = (int)hue;
			double f = hue - sector;
			int hi = (int)max, lo = (int)min, up = (int)(min + (max - min) * f), down = (int)(max - (max - min) * f);
			switch (sector)
			{
				case 0: return Color.FromArgb(hi, up, lo);
				case 1: return Color.FromArgb(down, hi, lo);
				case 2: return Color.FromArgb(lo, hi, up);
				case 3: return Color.FromArgb(lo, down, hi);
				case 4: return Color.FromArgb(up, lo, hi);
				default: return Color.FromArgb(hi, lo, down);
			}
		}

		/// <summary>Действительный цвет объекта с учетом цветов "по слою" и "по блоку"</summary>
		public static Color EntColor(CADEntity ent, CADInsert insert)
		{
			// A by-layer colour comes from the layer and a by-block colour from the insert. The
			// insert is resolved with a null insert, so its own by-block colour falls to
			// defaultColor. The second check keeps a layer or insert that itself holds a marker
			// colour from returning the marker.
			Color c = ent.Color;
			if (c == clByLayer)
				c = ent.Layer != null ? ent.Layer.Color : defaultColor;
			else if (c == clByBlock)
				c = insert != null ? EntColor(insert, null) : defaultColor;
			if (c == clByLayer || c == clByBlock)
				c = defaultColor;
			return c;
		}

		public static void DisposeObject(object obj)
		{
			// Anything that is not IDisposable, including null, is ignored.
			IDisposable d = obj as IDisposable;
			if (d != null)
				d.Dispose();
		}

		public static void DisposeObject<T>(ref T obj)
		{
			DisposeObject((object)obj);
			// Clearing the reference keeps the same object from being disposed again through this
			// variable.
			obj = default(T);
		}

		/// <summary>Очищает коллекцию, создавая ее при отсутствии</summary>
		public static void ResetCollection<T>(ref CADCollection<T> list)
		{
			// Afterwards the list is never null and always empty.
			if (list == null)
				list = new CADCollection<T>();
			else
				list.Clear();
		}

		public static void ClearCollection<T>(CADCollection<T> list)
		{
			if (list != null)
				list.Clear();
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T c = a;
			a = b;
			b = c;
		}

		public static void Exchange<T>(ref T a, ref T b)
		{
			Swap(ref a, ref b);
		}

		public static int StrToIntDef(string s, int def)
		{
			int res;
			// Null, text that is not an integer, and values outside Int32 all give def. Parsing is
			// culture-independent, and a leading sign is accepted.
			return int.TryParse(s == null ? null : s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out res) ? res : def;
		}

		/// <summary>Разбор шестнадцатеричного числа (дескрипторы)</summary>
		public static ulong ParseHex(string s)
		{
			ulong res;
			// Digits only, with no "0x" prefix. Invalid input and values over 64 bits give 0, the
			// same as a real handle of 0. Example: "1F" gives 31.
			return ulong.TryParse(s == null ? null : s.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out res) ? res : 0;
		}

		/// <summary>Шестнадцатеричное число из строки</summary>
		internal static int gbe(string s)
		{
			return (int)ParseHex(s);
		}

		public static bool IsInt32(string s)
		{
			int res;
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out res);
		}

		internal static bool boa(string s)
		{
			return IsInt32(s);
		}

		/// <summary>Равенство чисел с точностью до знаков округления</summary>
		internal static bool boa(double a, double b)
		{
			// Absolute tolerance of 1e-6: 1.0000005 equals 1, but 1.000002 does not.
			return Math.Abs(a - b) < CADMath.accuracy;
		}

		/// <summary>Округление до целого в пределах Int32</summary>
		public static int ToInt(double value)
		{
			// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Clamping before
			// the cast keeps out-of-range values at the Int32 limits.
			value = Math.Round(value);
			if (value > int.MaxValue)
				return int.MaxValue;
			if (value < int.MinValue)
				return int.MinValue;
			return (int)value;
		}

		/// <summary>Целое из строки, def при ошибке</summary>
		internal static int bnx(string s, int def)
		{
			return StrToIntDef(s, def);
		}

		public static double RadToDeg(double angle)
		{
			return angle * 180.0 / Math.PI;
		}

		/// <summary>Радианы в градусы</summary>
		internal static double bnx(double angle)
		{
			return RadToDeg(angle);
		}

		/// <summary>Перевод точки из системы объекта (выдавливание) в мировую</summary>
		internal static void bnx(ref DPoint point, DPoint extrusion)
		{
			CADExtrusion.DoExtrusion(ref point, extrusion);
		}

		/// <summary>Заменяет вхождения code (без учета регистра) попеременно на on и off</summary>
		internal static string bnx(string s, string code, string on, string off)
		{
			StringBuilder sb = new StringBuilder();
			bool isOn = false;
			int start = 0, i;
			// The first match gets on, the second off, and so on. Example: "a%%ub%%uc" with code
			// "%%u", on "<u>", off "</u>" gives "a<u>b</u>c". A final unmatched on is left open.
			while ((i = s.IndexOf(code, start, StringComparison.OrdinalIgnoreCase)) >= 0)
			{
				isOn = !isOn;
				sb.Append(s, start, i - start).Append(isOn ? on : off);
				start = i + code.Length;
			}
			return sb.Append(s, start, s.Length - start).ToString();
		}

		/// <summary>Коды %% текста AutoCAD: %%c, %%d, %%p - в \U+, %%% - в %; textMode - также %%nnn</summary>
		internal static string boa(string s, bool textMode)
		{
			// With no "%%" the same string instance is returned.
			if (s == null || s.IndexOf("%%") < 0)
				return s;
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < s.Length)
			{
				// "%%" needs a following character, so a trailing "%%" is copied as is.
				if (s[i] == '%' && i + 2 < s.Length && s[i + 1] == '%')
				{
					char c = char.ToUpper(s[i + 2]);
					string code = c == 'C' ? "\\U+2205" : c == 'D' ? "\\U+00B0" : c == 'P' ? "\\U+00B1" : c == '%' ? "%" : null;
					if (code != null)
					{
						sb.Append(code);
						i += 3;
						continue;
					}
					// Only in textMode, exactly three digits give a character code: "%%065" gives
					// 'A'. Other unknown codes, such as "%%u", are copied unchanged.
					int n = 0;
					while (textMode && n < 3 && i + 2 + n < s.Length && char.IsDigit(s[i + 2 + n]))
						n++;
					if (n == 3)
					{
						sb.Append((char)int.Parse(s.Substring(i + 2, 3)));
						i += 5;
						continue;
					}
				}
				sb.Append(s[i++]);
			}
			return sb.ToString();
		}

		/// <summary>Символ (код, сдвинутый на 3 бита) - пробел внутри справа-налево текста</summary>
		internal static bool gba(int code)
		{
			// Shifts out the low 3 bits before the test, e.g. 256 becomes 32, a space.
			return char.IsWhiteSpace((char)(code >> 3));
		}

		/// <summary>Имя TTF шрифта без расширения</summary>
		internal static string bny(string name)
		{
			int i = name.ToUpper().IndexOf(FontsParameters.TtfExtension.ToUpper());
			// The name is cut at the first case-insensitive match of the extension, only when the
			// match is past position 0. A name that starts with the extension is kept whole.
			return (i > 0 ? name.Substring(0, i) : name).Trim();
		}

		public static string GetUpperName(string name)
		{
			// Null becomes empty. The invariant upper case keeps comparisons independent of the
			// current culture.
			return name == null ? string.Empty : name.ToUpperInvariant();
		}

		/// <summary>Кодирует управляющие символы строки как в DXF (^J, "^ ")</summary>
		public static string EncodeText(string s)
		{
			if (s == null)
				return s;
			StringBuilder sb = new StringBuilder();
			foreach (char c in s)
			{
				// '^' becomes "^ " so DecodeText can tell it from a control code. Characters below
				// space become '^' plus the character 64 higher, e.g. '\n' (10) gives "^J".
				if (c == '^')
					sb.Append("^ ");
				else if (c < ' ')
					sb.Append('^').Append((char)(c + 64));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>Обратное преобразование EncodeText</summary>
		public static string DecodeText(string s)
		{
			if (s == null || s.IndexOf('^') < 0)
				return s;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				// A lone '^' at the end is copied as is.
				if (s[i] == '^' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == ' ' ? '^' : (char)(c - 64));
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		/// <summary>Значок окна сообщения (значения MessageBoxIcon)</summary>
		public enum MsgBoxIconEx
		{
			/// <summary>
			/// The values equal the MessageBoxIcon members, so ShowMessageBox can cast directly.
			/// </summary>
			Hand = 16,
			Exclamation = 48,
			Asterisk = 64
		}

		/// <summary>
		/// Shows a message box when a WinForms message loop runs on this thread (a desktop program);
		/// elsewhere (a server, a console program) the message goes to the trace, so no window blocks the caller.
		/// </summary>
		public static void ShowMessageBox(string text, string caption, MsgBoxIconEx icon)
		{
			if (Application.MessageLoop)
				MessageBox.Show(text, caption, MessageBoxButtons.OK, (MessageBoxIcon)icon);
			else
				System.Diagnostics.Trace.WriteLine(caption + ": " + text);
		}

		public static void MostrarMensajeEx(string text, string caption, MsgBoxIconEx icon)
		{
			ShowMessageBox(text, caption, icon);
		}

		internal static void bnx(string text, string caption, MsgBoxIconEx icon)
		{
			ShowMessageBox(text, caption, icon);
		}

		/// <summary>Допуск узлов и контрольных точек сплайна по умолчанию</summary>
		public const double DefaultTolerance = 1E-10;
		/// <summary>Число точек на виток спирали</summary>
		public const int HelixPrecision = 24;
		/// <summary>Наибольшее число штрихов на отрезке (больше - рисуется сплошной)</summary>
		public const int MaxDashesPerLine = 10000;
		/// <summary>Число точек, начиная с которого полилиния считается большой</summary>
		public const int PointsThreshold = 4096;
		/// <summary>Наибольшее число точек кривой, для которой меняется разбиение</summary>
		public const int MaxPointCountForHatch = 100000;
		/// <summary>Заливать штриховки по умолчанию</summary>
		public static bool FillHatchesDefault = true;
		/// <summary>Сохранять пропорции изображения при изменении размера маркерами</summary>
		public static bool respectImageentRatio = true;
		/// <summary>Сплошная линия</summary>
		public static readonly SGLines sgLinesObj = new SGLines();

		/// <summary>
		/// Переводит точку из системы объекта (OCS) с нормалью extrusion в мировую
		/// </summary>
		public static void RotateZ(ref DPoint point, DPoint extrusion)
		{
			if (DPoint.Extruded(extrusion))
				CADExtrusion.DoExtrusion(ref point, extrusion);
		}

		/// <summary>
		/// Переводит вектор из системы объекта в мировую
		/// </summary>
		public static void CheckR(ref DPoint vector, DPoint extrusion)
		{
			// Vectors can use the point transformation because DoExtrusion applies no translation.
			RotateZ(ref vector, extrusion);
		}

		public static bool PointsDiffer(DPoint a, DPoint b)
		{
			// Per-axis absolute tolerance of 1e-10, much tighter than CADMath.accuracy.
			return Math.Abs(a.X - b.X) > 1E-10 || Math.Abs(a.Y - b.Y) > 1E-10 || Math.Abs(a.Z - b.Z) > 1E-10;
		}

		public static double SGArcCos(double value)
		{
			// Clamping keeps rounding such as 1.0000000001 from making Math.Acos return NaN; that
			// value gives 0.
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, value)));
		}

		/// <summary>
		/// Точка пересечения прямых, проходящих через отрезки a и b (в плоскости XY)
		/// </summary>
		public static DPoint AreIntersected(PointPair a, PointPair b, ref IntersectionMode mode)
		{
			DPoint p = DPoint.Empty;
			// Any crossing of the infinite lines counts as Point; results 0 and -1 both give
			// Parallel. Z is copied because CrossPoints2D sets only X and Y.
			mode = CADMath.CrossPoints2D(a.point1, a.point2, b.point1, b.point2, ref p) > 0 ? IntersectionMode.Point : IntersectionMode.Parallel;
			p.Z = a.point1.Z;
			return p;
		}

		/// <summary>
		/// Точка пересечения отрезков a и b (в плоскости XY); mode = None, если их нет
		/// </summary>
		public static DPoint Intersection(PointPair a, PointPair b, ref IntersectionMode mode)
		{
			DPoint p = DPoint.Empty;
			// Only a crossing inside both segments (within tolerance) counts.
			mode = CADMath.CrossPoints2D(a.point1, a.point2, b.point1, b.point2, ref p) == 2 ? IntersectionMode.Point : IntersectionMode.None;
			p.Z = a.point1.Z;
			return p;
		}

		/// <summary>
		/// Масштабы по осям X и Y матрицы обхода
		/// </summary>
		public static void DoScale2D(ref CADIterate iterate)
		{
			CADMatrix m = iterate.matrix;
			// Lengths of the first two matrix rows. Example: rows (0,2) and (-3,0) give xScale 2
			// and yScale 3.
			iterate.xScale = (float)Math.Sqrt(m[0, 0] * m[0, 0] + m[0, 1] * m[0, 1]);
			iterate.yScale = (float)Math.Sqrt(m[1, 0] * m[1, 0] + m[1, 1] * m[1, 1]);
		}

		/// <summary>Добавляет точку сплайна в список 2D-точек</summary>
		internal static void bnx(CADCollection<CAD2DPoint> list, DPoint point)
		{
			list.Add(new CAD2DPoint(point));
		}

		/// <summary>Ненулевой вектор (подъем)</summary>
		internal static bool bnx(DPoint point)
		{
			return PointsDiffer(point, DPoint.Empty);
		}

		/// <summary>Восстанавливает параметры обхода конвертера (в тот же объект: его держат вызывающие обхода)</summary>
		internal static void bnx(CADConverter converter, CADIterate saved)
		{
			// Writes into the existing Params object, because callers hold that object. Only these
			// five fields are restored.
			CADIterate p = converter.Params;
			p.matrix = saved.matrix;
			p.matrix2 = saved.matrix2;
			p.insert = saved.insert;
			p.xScale = saved.xScale;
			p.yScale = saved.yScale;
		}

		/// <summary>Совпадение точек</summary>
		internal static bool bnx(DPoint a, DPoint b)
		{
			// Same 1e-10 per-axis tolerance as PointsDiffer.
			return !PointsDiffer(a, b);
		}

		/// <summary>Расширяет прямоугольник до точки</summary>
		internal static void bnx(ref DRect rect, DPoint point)
		{
			rect.Expand(point);
		}


		/// <summary>
		/// Дескриптор стандартного размерного стиля (STANDARD)
		/// </summary>
		internal const ulong cStandardDimStyleHandle = 0x27;

		/// <summary>
		/// Размер ячейки MINSERT в пикселях, меньше которого ячейка считается точкой
		/// </summary>
		internal const int TinyInsertCheck2 = 2;


		/// <summary>
		/// Уровень продукта для ключа с флагом "l"
		/// </summary>
		public static readonly string RunTimeLicence = "Run-time licence";

		/// <summary>
		/// Уровень продукта для ключа с флагом "p"
		/// </summary>
		public static readonly string Plataforma = "Platform licence";


		/// <summary>
		/// GDSII: элементы загружаются плоскими объектами (FlatHatch, FlatPoly) - быстрее для больших файлов
		/// </summary>
		public static bool GDSOptimisation;


		/// <summary>
		/// Точка чертежа для точки (x, y) устройства, на которое чертеж выведен в прямоугольник rect;
		/// до первого вывода - как если бы чертеж был вписан в rect
		/// </summary>
		public static DPoint GetRealPoint(int x, int y, CADImage image, RectangleF rect)
		{
			CADMatrix m = image.Painter.DrawMatrix;
			// A zero matrix means nothing has been drawn yet, so a fit into rect is computed. If
			// Fit fails, CADUnProject gets the zero matrix and returns DPoint.Empty.
			if (m.IsZero() && image.Painter.Fit(image.Extents, rect, ref m))
				return Unproject(m, x, y);
			return CADUnProject(x, y, image, true);
		}

		/// <summary>
		/// Точка чертежа на плоскости XY (onPlane; другой плоскости у плоского рисовальщика нет) для точки (x, y)
		/// устройства последнего вывода
		/// </summary>
		public static DPoint CADUnProject(int x, int y, CADImage image, bool onPlane)
		{
			return Unproject(image.Painter.DrawMatrix, x, y);
		}

		/// <summary>
		/// Точка чертежа (Z = 0) для точки устройства (x, y) при матрице отрисовки m
		/// </summary>
		internal static DPoint Unproject(CADMatrix m, double x, double y)
		{
			// Inverts the 2×2 XY part, with translation in row 3. Example: scale 2 and translation
			// (10,20): device (14,26) gives (2,3). A singular matrix gives DPoint.Empty.
			double det = m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0];
			if (det == 0.0)
				return DPoint.Empty;
			double dx = x - m[3, 0], dy = y - m[3, 1];
			return new DPoint((dx * m[1, 1] - dy * m[1, 0]) / det, (dy * m[0, 0] - dx * m[0, 1]) / det, 0.0);
		}

		/// <summary>
		/// Делает отрезок start - point горизонтальным или вертикальным (что ближе)
		/// </summary>
		public static void GetBestOrtho(ref Point point, Point start)
		{
			// On a tie the segment becomes vertical.
			if (Math.Abs(point.X - start.X) > Math.Abs(point.Y - start.Y))
				point.Y = start.Y;
			else
				point.X = start.X;
		}

		public static void ApplyOrtho(ref Point point, Point start)
		{
			GetBestOrtho(ref point, start);
		}

		/// <summary>
		/// Прямоугольник с противоположными углами p1, p2
		/// </summary>
		public static Rectangle SetNewRect(Point p1, Point p2)
		{
			// The result is normalized whatever the corner order.
			return Rectangle.FromLTRB(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y));
		}

		/// <summary>
		/// Переводит вектор матрицей m (без смещения)
		/// </summary>
		internal static void bnx(ref DPoint vector, CADMatrix m)
		{
			// Subtracting the image of the origin removes the translation and leaves only the
			// linear part.
			vector = m.AffinePtXMat(vector) - m.AffinePtXMat(DPoint.Empty);
		}

		public static bool IsWebPath(string path)
		{
			// Only these three schemes count, in any letter case.
			return path != null && (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				|| path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Загружает файл по адресу url в память
		/// </summary>
		public static Stream LoadDataFromWeb(string url)
		{
			// The whole file is read into memory before returning. The stream does not depend on
			// the client, which is disposed here. Download errors propagate to the caller.
			using (WebClient client = new WebClient())
				return new MemoryStream(client.DownloadData(url));
		}


		/// <summary>
		/// Число отрезков в окружности для вывода чертежа в область area (в точках устройства):
		/// отрезок около 8 точек на окружности во всю область, от 47 (как по умолчанию) до 720
		/// </summary>
		public static int SetNumberOfPartsInCurve(RectangleF area)
		{
			// Example: an 800×600 area gives π·800/8 ≈ 314. Areas under about 120 units give 47,
			// and areas over about 1834 give 720.
			return (int)Math.Max(47.0, Math.Min(720.0, Math.PI * Math.Max(area.Width, area.Height) / 8.0));
		}

	}
}
