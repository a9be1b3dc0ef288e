/*
 * Implements the native CAD interface for 32-bit processes by forwarding each call to the static
 * DLLWin32Import functions. CreateCAD and CreateCADEx store the returned document handle in the
 * base Instance. Most later calls pass Instance along and run only while the base reports
 * isOpened; otherwise they return 0, IntPtr.Zero, an empty string, a zeroed array or the unchanged
 * input. Calls that take no document (registration, supported extensions, last error, TTF mode,
 * type info, SHX options) go straight through.
 */
using System;
using System.Drawing;

namespace WebCAD.Engines
{
    public class DLLWin32ImportBase : DLLWinImportBase
    {
        /// <summary>
        /// The library file name is given to the base class, which presumably uses it for loading
        /// and state.
        /// </summary>
        public DLLWin32ImportBase() : base("cadview.dll") { }

        public override int StRgW(string AUser, string AEMail, string AKey) {
            return DLLWin32Import.StRgW(AUser, AEMail, AKey);
        }

        public override int GetSupportedExts(string ASupportedExts)
        {
            return DLLWin32Import.GetSupportedExts(ASupportedExts);
        }

        public override int RotToViewCAD(int direction)
        {
            // When no document is open, this returns 0 without calling the library; the same guard
            // is used by every instance-bound method below.
            return isOpened ? DLLWin32Import.RotToViewCAD(Instance, direction) : 0;
        }

        public override int SetCADLayerColor(IntPtr layer, int AColor)
        {
            // Layer calls take the layer pointer returned by CADLayer instead of Instance, but are
            // still guarded by isOpened.
            return isOpened ? DLLWin32Import.SetCADLayerColor(layer, AColor) : 0;
        }

        public override int GetCADBorderType(ref int ABorderType)
        {
            return isOpened ? DLLWin32Import.GetCADBorderType(Instance, ref ABorderType) : 0;
        }

        public override int SetCADBorderType(int ABorderType)
        {
            return isOpened ? DLLWin32Import.SetCADBorderType(Instance, ABorderType) : 0;
        }

        public override int GetCADBorderSize(ref double ABorderSize)
        {
            return isOpened ? DLLWin32Import.GetCADBorderSize(Instance, ref ABorderSize) : 0;
        }

        public override int SetCADBorderSize(double ABorderSize)
        {
            return isOpened ? DLLWin32Import.SetCADBorderSize(Instance, ABorderSize) : 0;
        }

        public override int SetShowLineWeightCAD(int AIsShow)
        {
            return isOpened ? DLLWin32Import.SetShowLineWeightCAD(Instance, AIsShow) : 0;
        }

        /* --DLL Connect-- */
        public override IntPtr CreateCAD(IntPtr hWindow, string lpFileName)
        {
            // The returned handle becomes Instance even when it is zero; the caller checks for
            // zero and reads the error.
            Instance = DLLWin32Import.CreateCAD(hWindow, lpFileName);
            return Instance;
        }

        public override IntPtr CreateCADEx(IntPtr hWindow, IntPtr lpFile, string lpFileName)
        {
            Instance = DLLWin32Import.CreateCADEx(hWindow, lpFile, lpFileName);
            return Instance;
        }

        public override int AddXRef(IntPtr xref, string name, ref FPoint pos, ref FPoint scale, double rot, IntPtr resInsert)
        {
            return isOpened ? DLLWin32Import.CADAddXRef(Instance, xref, name, ref pos, ref scale, rot, resInsert) : 0;
        }

        public override int GetCADXRefTransparency(ref float transparency)
        {
            return isOpened ? DLLWin32Import.GetCADXRefTransparency(Instance, ref transparency) : 0;
        }

        public override int SetCADXRefTransparency(float transparency)
        {
            return isOpened ? DLLWin32Import.SetCADXRefTransparency(Instance, transparency) : 0;
        }

        public override int CloseCAD()
        {
            // Closing passes the current Instance; this wrapper does not reset it.
            return isOpened ? DLLWin32Import.CloseCAD(Instance) : 0;
        }

        public override IntPtr CurrentLayoutCAD(int index, bool doChange)
        {
            return isOpened ? DLLWin32Import.CurrentLayoutCAD(Instance, index, doChange) : IntPtr.Zero;
        }

        public override int DefaultLayoutIndex()
        {
            return isOpened ? DLLWin32Import.DefaultLayoutIndex(Instance) : 0;
        }

        /// <summary>
        /// Reads up to 4096 chars into a fixed buffer and decodes them with the base
        /// ConvertEncodingFrom1251. The result is an empty string when no document is open.
        /// </summary>
        public override string GetLayoutName(int index)
        {
            if (!isOpened)
                return string.Empty;

            var name = new char[4096];
            DLLWin32Import.CADLayoutName(Instance, index, name, 4096);
            var res = ConvertEncodingFrom1251(name);
            return res;
        }

        public override int CADLayoutsCount()
        {
            return isOpened ? DLLWin32Import.CADLayoutsCount(Instance) : 0;
        }

        public override int DrawCAD(IntPtr hDC, ref Rect rect)
        {
            return isOpened ? DLLWin32Import.DrawCAD(Instance, hDC, ref rect) : 0;
        }

        public override int GetExtentsCAD(ref FRect rect)
        {
            return isOpened ? DLLWin32Import.GetExtentsCAD(Instance, ref rect) : 0;
        }

        public override int CADLayerCount()
        {
            return isOpened ? DLLWin32Import.CADLayerCount(Instance) : 0;
        }

        public override IntPtr CADLayer(int index, ref CADData lpData)
        {
            return isOpened ? DLLWin32Import.CADLayer(Instance, index, ref lpData) : IntPtr.Zero;
        }

        public override int GetLastErrorCAD(char[] lbBuf, int size)
        {
            // Not guarded, so an error from a failed CreateCAD can still be read while no document
            // is open.
            return DLLWin32Import.GetLastErrorCAD(lbBuf, size);
        }

        public override int DrawCADEx(ref CADDraw lpcd)
        {
            return isOpened ? DLLWin32Import.DrawCADEx(Instance, ref lpcd) : 0;
        }

        public override int CADLayerVisible(IntPtr layer, int Visible)
        {
            return isOpened ? DLLWin32Import.CADLayerVisible(layer, Visible) : 0;
        }

        public override int CADSetViewPort(int left, int top, int width, int height)
        {
            return isOpened ? DLLWin32Import.CADSetViewPort(Instance, left, top, width, height) : 0;
        }

        public override int CADVisible(string lpLayerName)
        {
            return isOpened ? DLLWin32Import.CADVisible(Instance, lpLayerName) : 0;
        }

        public override IntPtr CADWrapInstance(IntPtr TypeInfo)
        {
            return isOpened ? DLLWin32Import.CADWrapInstance(Instance, TypeInfo) : IntPtr.Zero;
        }

        public override IntPtr CADGetTypeInfo(object obj)
        {
            return DLLWin32Import.CADGetTypeInfo(obj);
        }

        public override int CADGetTTFMode()
        {
            return DLLWin32Import.CADGetTTFMode();
        }

        public override int CADSetTTFMode(int mode)
        {
            return DLLWin32Import.CADSetTTFMode(mode);
        }

        public override int GetAbsSizeCAD(ref float AbsWidth, ref float AbsHeight)
        {
            return isOpened ? DLLWin32Import.GetAbsSizeCAD(Instance, ref AbsWidth, ref AbsHeight) : 0;
        }

        public override int GetBoxCAD(ref FRect rect)
        {
            return isOpened ? DLLWin32Import.GetBoxCAD(Instance, ref rect) : 0;
        }

        public override int GetSnapPoint(int x, int y, ref FPoint pointInUCS, ref SnapData data)
        {
            return isOpened ? DLLWin32Import.GetSnapPoint(Instance, x, y, ref pointInUCS, ref data) : 0;
        }

        public override int SetObjectSnap(uint flags)
        {
            return isOpened ? DLLWin32Import.SetObjectSnap(Instance, flags) : 0;
        }

        public override int SetProcessMessagesCAD(int AIsProcess)
        {
            return isOpened ? DLLWin32Import.SetProcessMessagesCAD(Instance, AIsProcess) : 0;
        }

        public override int SaveCADtoFileWithXMLParams(string XmlExportParams, ProgressProc ProgressProc)
        {
            // The progress callback is handed to the library for the length of the save.
            return isOpened ? DLLWin32Import.SaveCADtoFileWithXMLParams(Instance, XmlExportParams, ProgressProc) : 0;
        }

        public override int SaveCADWithXMLParametrs(string XmlExportParams)
        {
            // Returns 0 when no document is open, the same value CADView.SaveAsPDF treats as
            // success.
            return isOpened ? DLLWin32Import.SaveCADWithXMLParametrs(Instance, XmlExportParams) : 0;
        }

        public override int SetBlackWhite(int cMode)
        {
            return isOpened ? DLLWin32Import.SetBlackWhite(Instance, cMode) : 0;
        }

        public override int SetDefaultColor(int defaultColor)
        {
            return isOpened ? DLLWin32Import.SetDefaultColor(Instance, defaultColor) : 0;
        }

        public override int GetNearestEntityWCS(string nearestEntityName, uint size, ref Rect r, ref IntPoint p, ref FPoint fp)
        {
            return isOpened ? DLLWin32Import.GetNearestEntityWCS(Instance, nearestEntityName, size, ref r, ref p, ref fp) : 0;
        }

        public override int GetEntityBox(IntPtr entHandle, ref FRect rect)
        {
            return isOpened ? DLLWin32Import.GetEntityBox(Instance, entHandle, ref rect) : 0;
        }

        public override int SetDrawingMatrix(double[] matrix)
        {
            return isOpened ? DLLWin32Import.SetDrawingMatrix(Instance, matrix) : 0;
        }

        /// <summary>
        /// Always returns 12 values and leaves them all zero when no document is open. Array2Matrix
        /// then gives a matrix whose only non-zero entry is the final 1.
        /// </summary>
        public override double[] GetDrawingMatrix()
        {
            var matrix = new double[12];

            if (isOpened)
                DLLWin32Import.GetDrawingMatrix(Instance, matrix);

            return matrix;
        }

        public override string ProcessXML(string xml)
        {
            // The library writes its reply into a ref object; the reply is an empty string when no
            // document is open.
            object res = "";
            if (isOpened)
                DLLWin32Import.ProcessXML(Instance, xml, ref res);

            return res.ToString();
        }

        public override int SetSHXOptions(string searchSHXPaths, string defaultSHXPath, string defaultSHXFont, bool useSHXFonts, bool useACADPaths)
        {
            // Unguarded, because CADView calls it in its constructor before any document exists.
            return DLLWin32Import.CADSetSHXOptions(searchSHXPaths, defaultSHXPath, defaultSHXFont, useSHXFonts, useACADPaths);
        }

        public override int CADApplyScale(Rect r)
        {
            return isOpened ? DLLWin32Import.CADApplyScale(Instance, ref r) : 0;
        }

        public override int GetScreenPoint(FPoint fp, ref Point sp)
        {
            return isOpened ? DLLWin32Import.GetScreenPoint(Instance, ref fp, ref sp) : 0;
        }

        public override FPoint GetPointCAD(FPoint point)
        {
            // Without an open document the input point comes back unchanged, so SetViewMode's axis
            // basis is then the unit axes.
            if (!isOpened) return point;
            DLLWin32Import.GetPointCAD(Instance, ref point);
            return point;
        }

        /* --Matrix Transformation -- */

        public override int CADScale(double s, double cx, double cy)
        {
            return isOpened ? DLLWin32Import.CADScale(Instance, s, cx, cy) : 0;
        }

        public override int CADMove(double dx, double dy)
        {
            return isOpened ? DLLWin32Import.CADMove(Instance, dx, dy) : 0;
        }

        public override int CADFitTo(float x, float y, float width, float height)
        {
            return isOpened ? DLLWin32Import.CADFitTo(Instance, x, y, width, height) : 0;
        }

        public override int CADRotate(double pitch, double turn, double roll, IntPtr pcx, IntPtr pcy, IntPtr pcz)
        {
            return isOpened ? DLLWin32Import.CADRotate(Instance, pitch, turn, roll, pcx, pcy, pcz) : 0;
        }

        public override int CADZoom(float x, float y, float width, float height, double l, double t, double r, double b)
        {
            return isOpened ? DLLWin32Import.CADZoom(Instance, x, y, width, height, l, t, r, b) : 0;
        }

        public override int CADShowObject(IntPtr EntHandle, float x, float y, float width, float height, out FRect rect)
        {
            // The out rectangle is assigned before the guard so it has a value even when no
            // library call is made.
            rect = new FRect();
            return isOpened ? DLLWin32Import.CADShowObject(Instance, EntHandle, x, y, width, height, out rect) : 0;
        }

        public override FPoint CADGetDrawRectCenter(ref FPoint ASize)
        {
            // FPoint.Zero stands in for the center when no document is open.
            return isOpened ? DLLWin32Import.CADGetDrawRectCenter(Instance, ref ASize) : FPoint.Zero;
        }
    }
}
