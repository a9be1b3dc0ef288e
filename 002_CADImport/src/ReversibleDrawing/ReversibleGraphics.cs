/*
 * Draws rubber-band lines, ellipses, polylines, filled rectangles and frames onto a Win32 device
 * context through GDI, using XOR-style raster modes so that drawing the same shape twice restores
 * the original pixels. Each method picks its mode from the background brightness and creates a pen
 * or brush in the background colour. It then selects that object, draws, restores the previous
 * mode and objects, and deletes what it created.
 */
using CADImport;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ReversibleDrawing
{
    internal class ReversibleGraphics
    {
		/// <summary>
		/// Win32 values passed to SetROP2, GetStockObject and CreatePen.
		/// </summary>
		private const int R2_NOT = 6;
		private const int R2_XORPEN = 7;
		private const int R2_NOTXORPEN = 10;
		private const int NULL_BRUSH = 5;
		private const int PS_SOLID = 0;
		private const int PS_DOT = 2;

		/// <summary>
		/// GetBrightness is the HSL lightness from 0 to 1, so black (0) picks darkValue and white
		/// (1) picks lightValue.
		/// </summary>
		private static int SelectByBrightness(Color color, int darkValue, int lightValue)
		{
			return color.GetBrightness() < 0.5 ? darkValue : lightValue;
		}

		public static void DrawReversibleLine(Point start, Point end, Color backColor, IntPtr handle, bool applyOrtho)
		{
			HandleRef dc = new HandleRef(null, handle);
			// The pen uses the background colour. XOR on a light background gives back XOR back,
			// which is black, while NOTXOR on a dark background gives its inverse, white, so the
			// line always contrasts with the background.
			int drawMode = SelectByBrightness(backColor, R2_NOTXORPEN, R2_XORPEN);
			IntPtr pen = NativeMethods.CreatePen(PS_SOLID, 1, ColorTranslator.ToWin32(backColor));
			int oldMode = NativeMethods.SetROP2(dc, drawMode);
			IntPtr oldBrush = NativeMethods.SelectObject(dc, new HandleRef(null, NativeMethods.GetStockObject(NULL_BRUSH)));
			IntPtr oldPen = NativeMethods.SelectObject(dc, new HandleRef(null, pen));
			NativeMethods.MoveToEx(dc, start.X, start.Y, null);
			if (applyOrtho)
			{
				// The end point may be moved by CADConst.ApplyOrtho relative to start before the
				// line is drawn.
				CADConst.ApplyOrtho(ref end, start);
			}
			NativeMethods.LineTo(dc, end.X, end.Y);
			NativeMethods.SetROP2(dc, oldMode);
			// The old brush and pen are selected back before DeleteObject, because a GDI object
			// must not be deleted while it is selected into a device context.
			NativeMethods.SelectObject(dc, new HandleRef(null, oldBrush));
			NativeMethods.SelectObject(dc, new HandleRef(null, oldPen));
			NativeMethods.DeleteObject(new HandleRef(null, pen));
		}

		public static void DrawReversibleEllipse(Point start, Point end, Color backColor, IntPtr handle, bool applyOrtho)
		{
			HandleRef dc = new HandleRef(null, handle);
			int drawMode = SelectByBrightness(backColor, R2_NOTXORPEN, R2_XORPEN);
			IntPtr pen = NativeMethods.CreatePen(PS_SOLID, 1, ColorTranslator.ToWin32(backColor));
			int oldMode = NativeMethods.SetROP2(dc, drawMode);
			// The null stock brush leaves the ellipse unfilled, so only its outline is inverted.
			IntPtr oldBrush = NativeMethods.SelectObject(dc, new HandleRef(null, NativeMethods.GetStockObject(NULL_BRUSH)));
			IntPtr oldPen = NativeMethods.SelectObject(dc, new HandleRef(null, pen));
			NativeMethods.MoveToEx(dc, start.X, start.Y, null);
			if (applyOrtho)
			{
				CADConst.ApplyOrtho(ref end, start);
			}
			// Here start and end are the corners of the bounding box that the ellipse is drawn in.
			NativeMethods.Ellipse(dc, start.X, start.Y, end.X, end.Y);
			NativeMethods.SetROP2(dc, oldMode);
			NativeMethods.SelectObject(dc, new HandleRef(null, oldBrush));
			NativeMethods.SelectObject(dc, new HandleRef(null, oldPen));
			NativeMethods.DeleteObject(new HandleRef(null, pen));
		}

		public static void DrawReversibleLines(Point[] points, Color backColor, IntPtr handle)
		{
			HandleRef dc = new HandleRef(null, handle);
			int drawMode = SelectByBrightness(backColor, R2_NOTXORPEN, R2_XORPEN);
			IntPtr pen = NativeMethods.CreatePen(PS_SOLID, 1, ColorTranslator.ToWin32(backColor));
			int oldMode = NativeMethods.SetROP2(dc, drawMode);
			IntPtr oldBrush = NativeMethods.SelectObject(dc, new HandleRef(null, NativeMethods.GetStockObject(NULL_BRUSH)));
			IntPtr oldPen = NativeMethods.SelectObject(dc, new HandleRef(null, pen));
			// Draws connected segments through the points in order, passing the array length as
			// the point count.
			NativeMethods.Polyline(dc, points, points.Length);
			NativeMethods.SetROP2(dc, oldMode);
			NativeMethods.SelectObject(dc, new HandleRef(null, oldBrush));
			NativeMethods.SelectObject(dc, new HandleRef(null, oldPen));
			NativeMethods.DeleteObject(new HandleRef(null, pen));
		}

		public static void FillReversibleRectangle(Rectangle rectangle, Color backColor, IntPtr handle)
		{
			HandleRef dc = new HandleRef(null, handle);
			// One of two raster operations is chosen by background brightness, and PatBlt combines
			// the brush with the screen pixels using it.
			int rasterOperation = SelectByBrightness(backColor, 10813541, 5898313);
			IntPtr brush = NativeMethods.CreateSolidBrush(ColorTranslator.ToWin32(backColor));
			int oldMode = NativeMethods.SetROP2(dc, R2_NOT);
			IntPtr oldBrush = NativeMethods.SelectObject(dc, new HandleRef(null, brush));
			NativeMethods.PatBlt(dc, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, rasterOperation);
			NativeMethods.SetROP2(dc, oldMode);
			NativeMethods.SelectObject(dc, new HandleRef(null, oldBrush));
			NativeMethods.DeleteObject(new HandleRef(null, brush));
		}

		public static void DrawReversibleFrame(Rectangle rectangle, Color backColor, FrameStyle style, IntPtr handle)
		{
			HandleRef dc = new HandleRef(null, handle);
			int drawMode;
			Color backgroundColor;
			if (backColor.GetBrightness() < 0.5)
			{
				drawMode = R2_NOTXORPEN;
				backgroundColor = Color.White;
			}
			else
			{
				drawMode = R2_XORPEN;
				backgroundColor = Color.Black;
			}
			IntPtr pen;
			// Dashed frames use a 1-pixel dotted pen; every other style uses a 2-pixel solid pen.
			if (style == FrameStyle.Dashed)
			{
				pen = NativeMethods.CreatePen(PS_DOT, 1, ColorTranslator.ToWin32(backColor));
			}
			else
			{
				pen = NativeMethods.CreatePen(PS_SOLID, 2, ColorTranslator.ToWin32(backColor));
			}
			int oldMode = NativeMethods.SetROP2(dc, drawMode);
			IntPtr oldBrush = NativeMethods.SelectObject(dc, new HandleRef(null, NativeMethods.GetStockObject(NULL_BRUSH)));
			IntPtr oldPen = NativeMethods.SelectObject(dc, new HandleRef(null, pen));
			// In opaque background mode, GDI uses this colour for the gaps of a styled pen; it is
			// white on dark backgrounds and black on light ones.
			NativeMethods.SetBkColor(dc, ColorTranslator.ToWin32(backgroundColor));
			NativeMethods.Rectangle(dc, rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom);
			NativeMethods.SetROP2(dc, oldMode);
			NativeMethods.SelectObject(dc, new HandleRef(null, oldBrush));
			NativeMethods.SelectObject(dc, new HandleRef(null, oldPen));
			NativeMethods.DeleteObject(new HandleRef(null, pen));
		}
    }
}
