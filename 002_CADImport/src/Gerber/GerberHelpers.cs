/*
 * Shared constants and static geometry helpers for reading Gerber data. The single-character codes
 * and two-letter parameter names give the letters the parser matches, and inchConst converts
 * inches to millimetres. GetParallelPoint turns a segment and a half-width into the four corners
 * of the band around it. CreatePolyline, CreateLine and CreateArc wrap points into CAD2D entities.
 * The class is abstract and its constructor protected, so it is used only through its static
 * members.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using CADImport;
using CADImport.GBR;
using System.Windows.Forms;

namespace Gerber
{
    internal abstract class GerberHelpers
    {
        /// <summary>
        /// Several codes share a character, and context decides the meaning: 'I' is both
        /// IncrementalCoordinate and IVal, 'A' is AbsoluteCoordinate and AAxis, 'D' is DLimit,
        /// DarkPolarity and DCommand, and 'M' is MLimit and EndCommand.
        /// </summary>
        public const char ParameterSeparation = '%';
        public const char LeadingZeroes = 'L';
        public const char TrailingZeroes = 'T';
        public const char AbsoluteCoordinate = 'A';
        public const char IncrementalCoordinate = 'I';
        public const char NLimit = 'N';
        public const char GLimit = 'G';
        public const char DLimit = 'D';
        public const char MLimit = 'M';
        public const char XVal = 'X';
        public const char YVal = 'Y';
        public const char IVal = 'I';
        public const char JVal = 'J';
        public const char One = '1';
        public const char Zero = '0';
        public const char AAxis = 'A';
        public const char BAxis = 'B';
        public const char DarkPolarity = 'D';
        public const char EndCommand = 'M';
        public const char DCommand = 'D';
        public const char GCommand = 'G';
        public const char EndBlock = '*';
        /// <summary>
        /// Millimetres per inch; for example, 2 inches times 25.4 gives 50.8 mm.
        /// </summary>
        public const double inchConst = 25.4;

        public const char ApertureCircle = 'C';
        public const char ApertureObround = 'O';
        public const char ApertureRectangle = 'R';
        public const char ApertureRegularPolygon = 'P';

		//Specific Commands
		public const string FormatStatement = "FS";
		public const string ModeParameter = "MO";
		public const string InchMode = "IN";
		public const string MillimeterMode = "MM";
		public const string MirrorImage = "MI";
		public const string ScaleFactor = "SF";
		public const string ImagePolarity = "IP";
		public const string PositivePolarity = "POS";
		public const string LayerName = "LN";
		public const string StepAndRepeat = "SR";
		public const string ImageRotation = "IR";
		public const string RotateObject = "RO";
		public const string ApertureDefintion = "AD";
		public const string LayerPolarity = "LP";

        /// <summary>
        /// GetAngle's result is treated as degrees: 90 is added to get the normal, then converted
        /// to radians. Both ends are offset by w1 along that normal, so the band is 2*w1 wide.
        /// Corners come in the order p0+, p1+, p1-, p0- to form a loop. Example: p0 (0,0), p1
        /// (10,0), w1 2, angle 0 gives (0,2), (10,2), (10,-2), (0,-2), up to tiny floating-point
        /// error from cos of 90 degrees.
        /// </summary>
        public static CAD2DPoint[] GetParallelPoint(double w1, CAD2DPoint p0, CAD2DPoint p1)
        {
            double alpha = CAD2DPoint.GetAngle(p0, p1);
            alpha = (System.Math.PI / 180) * (alpha + 90);
            double my = System.Math.Sin(alpha);
            double mx = System.Math.Cos(alpha);
            double dx = w1 * mx;
            double dy = w1 * my;
            return new CAD2DPoint[4] {
				new CAD2DPoint(p0.X + dx,p0.Y + dy),new CAD2DPoint(p1.X + dx,p1.Y + dy),
				new CAD2DPoint(p1.X - dx,p1.Y - dy),new CAD2DPoint(p0.X - dx,p0.Y - dy)};
        }

        /// <summary>
        /// Same computation for DPoint, with every corner's Z set to 0.
        /// </summary>
        public static DPoint[] GetParallelPoint(double w1, DPoint p0, DPoint p1)
        {
            double alpha = DPoint.GetAngle(p0, p1);
            alpha = (System.Math.PI / 180) * (alpha + 90);
            double my = System.Math.Sin(alpha);
            double mx = System.Math.Cos(alpha);
            double dx = w1 * mx;
            double dy = w1 * my;
            return new DPoint[4] {
				new DPoint(p0.X + dx,p0.Y + dy,0),new DPoint(p1.X + dx,p1.Y + dy,0),
				new DPoint(p1.X - dx,p1.Y - dy,0),new DPoint(p0.X - dx,p0.Y - dy,0)};
        }

		/// <summary>
		/// Bulges gets a fresh empty collection before any vertex is added; vertices keep array
		/// order, an empty array yields a polyline with no vertices, and cl sets Closed.
		/// </summary>
		internal static CAD2DPolyline CreatePolyline(CAD2DPoint[] p, bool cl)
		{
			CAD2DPolyline polyLine = new CAD2DPolyline();
			polyLine.Bulges = new CADCollection<float>();
			for (int i = 0; i < p.Length; ++i)
				polyLine.AddVertex(p[i]);
			polyLine.Closed = cl;
			return polyLine;
		}

		internal static CAD2DLine CreateLine(CAD2DPoint start, CAD2DPoint end)
		{
			return new CAD2DLine { StartPoint = start, EndPoint = end };
		}

		/// <summary>
		/// The arc is always counter-clockwise, and BuildPoints runs before return so its points
		/// match the radius, centre and parameters given.
		/// </summary>
		internal static CAD2DArc CreateArc(double rad, CAD2DPoint pCenter, double start, double end)
		{
			CAD2DArc ret = new CAD2DArc
			{
				Radius = rad,
				CenterPoint =  pCenter,
				StartParam = start,
				EndParam = end,
				CounterClockWise = true
			};
			ret.BuildPoints();
			return ret;

		}

        protected GerberHelpers()
        {
        }

    }


}
