/*
 * Declares the platform-invoke entry points of the native CAD library that the engine wrappers
 * call. Most functions take the drawing handle hObject, which CreateCAD or CreateCADEx returns,
 * and most answer with an int. The handle is released with CloseCAD. CharSet.Unicode sends strings
 * as UTF-16. Structures such as FRect, FPoint, Rect, CADDraw and SnapData go by reference so the
 * library can fill them, and text the library writes comes back through char buffers that the
 * caller sizes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WebCAD.Engines
{
    /// <summary>
    /// The exports of cadview.dll (under Mono the dllmap in WebCAD.dll.config names the library that stands in
    /// for it). Strings are UTF-16; the calling convention is the platform's (Winapi)
    /// </summary>
    internal static class DLLWin32Import
    {
        /// <summary>
        /// Every import uses this one name, so a different library file needs a change here only.
        /// </summary>
        private const string Dll = "cadview.dll";

        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int StRgW(string AUser, string AEMail, string AKey);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetSupportedExts(string ASupportedExts);
        /// <summary>
        /// Each bool parameter is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADSetSHXOptions(string searchSHXPaths, string defaultSHXPath, string defaultSHXFont, bool useSHXFonts, bool useACADPaths);
        /// <summary>
        /// The returned IntPtr is the hObject that the other calls take, and it is released with
        /// CloseCAD.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CreateCAD(IntPtr hWindow, string lpFileName);
        /// <summary>
        /// lpFile goes as a raw pointer, so the caller provides and owns the memory it points to
        /// for the length of the call.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CreateCADEx(IntPtr hWindow, IntPtr lpFile, string lpFileName);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CloseCAD(IntPtr hObject);
        /// <summary>
        /// The caller provides the char array and its size, and [In, Out] copies the characters the
        /// library writes back into that array.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetLastErrorCAD([In, Out] char[] lbBuf, int size);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int RotToViewCAD(IntPtr hObject, int direction);
        /// <summary>
        /// This call and CADLayerVisible take a layer pointer, such as the one CADLayer returns,
        /// rather than the drawing handle.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetCADLayerColor(IntPtr layer, int AColor);
        /// <summary>
        /// The Get calls fill the caller's variable through ref, while their Set counterparts take
        /// the value directly.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetCADBorderType(IntPtr hObject, ref int ABorderType);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetCADBorderType(IntPtr hObject, int ABorderType);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetCADBorderSize(IntPtr hObject, ref double ABorderSize);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetCADBorderSize(IntPtr hObject, double ABorderSize);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetShowLineWeightCAD(IntPtr hObject, int AIsShow);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADAddXRef(IntPtr hObject, IntPtr xref, string name, ref FPoint pos, ref FPoint scale, double rot, IntPtr resInsert);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetCADXRefTransparency(IntPtr hObject, ref float transparency);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetCADXRefTransparency(IntPtr hObject, float transparency);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CurrentLayoutCAD(IntPtr hObject, int index, bool doChange);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int DefaultLayoutIndex(IntPtr hObject);
        /// <summary>
        /// The name comes back through a caller-sized buffer, in the same way as GetLastErrorCAD.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADLayoutName(IntPtr hObject, int index, [In, Out] char[] name, int size);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADLayoutsCount(IntPtr hObject);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int DrawCAD(IntPtr hObject, IntPtr hDC, ref Rect rect);
        /// <summary>
        /// lpcd needs Size set to the Marshal.SizeOf of CADDraw before the call.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int DrawCADEx(IntPtr hObject, ref CADDraw lpcd);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetExtentsCAD(IntPtr hObject, ref FRect rect);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetBoxCAD(IntPtr hObject, ref FRect rect);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetAbsSizeCAD(IntPtr hObject, ref float AbsWidth, ref float AbsHeight);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADLayerCount(IntPtr hObject);
        /// <summary>
        /// lpData is filled by reference for the layer at index, and the IntPtr answer is the value
        /// that the layer-pointer calls accept.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CADLayer(IntPtr hObject, int index, ref CADData lpData);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADLayerVisible(IntPtr layer, int Visible);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADVisible(IntPtr hObject, string lpLayerName);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADSetViewPort(IntPtr hObject, int left, int top, int width, int height);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CADWrapInstance(IntPtr hObject, IntPtr TypeInfo);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern IntPtr CADGetTypeInfo(object obj);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADGetTTFMode();
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADSetTTFMode(int mode);
        /// <summary>
        /// The snap point comes back in pointInUCS and its details in data, both filled by
        /// reference.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetSnapPoint(IntPtr hObject, int x, int y, ref FPoint pointInUCS, ref SnapData data);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetObjectSnap(IntPtr hObject, uint flags);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetProcessMessagesCAD(IntPtr hObject, int AIsProcess);
        /// <summary>
        /// The ProgressProc delegate is marshalled as a function pointer, so it has to stay
        /// referenced for as long as the library may call it.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SaveCADtoFileWithXMLParams(IntPtr hObject, string XmlExportParams, ProgressProc ProgressProc);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SaveCADWithXMLParametrs(IntPtr hObject, string XmlExportParams);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetBlackWhite(IntPtr hObject, int cMode);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetDefaultColor(IntPtr hObject, int defaultColor);
        /// <summary>
        /// The name goes in as a plain input string together with size, and the results come back
        /// in r, p and fp by reference.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetNearestEntityWCS(IntPtr hObject, string nearestEntityName, uint size, ref Rect r, ref IntPoint p, ref FPoint fp);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetEntityBox(IntPtr hObject, IntPtr entHandle, ref FRect rect);
        /// <summary>
        /// The array is handed over as a flat block of doubles. GetDrawingMatrix marks its array
        /// [In, Out] so the library's values come back in it.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int SetDrawingMatrix(IntPtr hObject, double[] matrix);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetDrawingMatrix(IntPtr hObject, [In, Out] double[] matrix);
        /// <summary>result: a VARIANT holding the answer as a BSTR</summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int ProcessXML(IntPtr hObject, string xml, [MarshalAs(UnmanagedType.Struct)] ref object result);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADApplyScale(IntPtr hObject, ref Rect r);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetScreenPoint(IntPtr hObject, ref FPoint fp, ref Point sp);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int GetPointCAD(IntPtr hObject, ref FPoint point);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADScale(IntPtr hObject, double s, double cx, double cy);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADMove(IntPtr hObject, double dx, double dy);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADFitTo(IntPtr hObject, float x, float y, float width, float height);
        /// <summary>
        /// pcx, pcy and pcz are raw pointers rather than ref doubles, so the caller provides the
        /// memory they point to.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADRotate(IntPtr hObject, double pitch, double turn, double roll, IntPtr pcx, IntPtr pcy, IntPtr pcz);
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADZoom(IntPtr hObject, float x, float y, float width, float height, double l, double t, double r, double b);
        /// <summary>
        /// rect is an out parameter, so the library fills it without needing an initial value from
        /// the caller.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern int CADShowObject(IntPtr hObject, IntPtr EntHandle, float x, float y, float width, float height, out FRect rect);
        /// <summary>
        /// This is the only import here that answers with a structure, returning an FPoint by
        /// value.
        /// </summary>
        [DllImport(Dll, CharSet = CharSet.Unicode)] public static extern FPoint CADGetDrawRectCenter(IntPtr hObject, ref FPoint ASize);
    }
}
