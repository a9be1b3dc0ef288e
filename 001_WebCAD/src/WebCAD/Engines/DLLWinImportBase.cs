/*
 * A native CAD engine is reached only through the abstract calls declared here. Most of them
 * return an int status, and their pointer, ref and char[] parameters follow the native exports.
 * The base class keeps just two pieces of state. The DLL name is fixed at construction. The
 * drawing handle Instance has a protected setter, so only this class and its subclasses can change
 * it. isOpened and GetHandle read that handle for callers. ConvertEncodingFrom1251 is the helper
 * shared by subclasses for turning a zero-terminated char buffer, such as the one GetLastErrorCAD
 * fills, into a string.
 */
using System;
using System.Drawing;

namespace WebCAD.Engines
{
    /// <summary>
    /// The API of the native CAD engine cadview.dll as CADView calls it; a subclass binds it to one build of the DLL
    /// </summary>
    public abstract class DLLWinImportBase
    {
        /// <summary>
        /// The constructor is protected, so only a subclass can create an instance. The name is
        /// stored as given, with no check.
        /// </summary>
        protected DLLWinImportBase(string dllName)
        {
            DllName = dllName;
        }

        /// <summary>
        /// The setter is private, so the name stays as the constructor set it for the object's
        /// lifetime.
        /// </summary>
        public string DllName { get; private set; }
        /// <summary>
        /// The engine's handle of the opened drawing (zero until CreateCAD or CreateCADEx succeeds)
        /// </summary>
        protected IntPtr Instance { get; set; }
        /// <summary>
        /// Reports open as soon as Instance is non-zero. It reports closed again only when
        /// something sets Instance back to IntPtr.Zero.
        /// </summary>
        protected bool isOpened
        {
            get { return Instance != IntPtr.Zero; }
        }
        /// <summary>
        /// Returns the handle boxed as an object, and IntPtr.Zero while no drawing is open.
        /// </summary>
        public object GetHandle()
        {
            return Instance;
        }
        /// <summary>
        /// The text the engine wrote into a caller's buffer, up to its ending zero. The exports take UTF-16
        /// (CharSet.Unicode), so no 1251 code page is left to convert
        /// </summary>
        protected string ConvertEncodingFrom1251(char[] text)
        {
            // The first zero ends the text. For example, {'a','b','\0','x'} gives end 2 and the
            // result "ab". With no zero the whole array is used, and an empty array gives "".
            int end = Array.IndexOf(text, '\0');
            return new string(text, 0, end < 0 ? text.Length : end);
        }

        public abstract int StRgW(string AUser, string AEMail, string AKey);
        public abstract int GetSupportedExts(string ASupportedExts);
        public abstract int RotToViewCAD(int direction);
        public abstract int SetCADLayerColor(IntPtr layer, int AColor);
        public abstract int GetCADBorderType(ref int ABorderType);
        public abstract int SetCADBorderType(int ABorderType);
        public abstract int GetCADBorderSize(ref double ABorderSize);
        public abstract int SetCADBorderSize(double ABorderSize);
        public abstract int SetShowLineWeightCAD(int AIsShow);
        public abstract IntPtr CreateCAD(IntPtr hWindow, string lpFileName);
        public abstract IntPtr CreateCADEx(IntPtr hWindow, IntPtr lpFile, string lpFileName);
        public abstract int AddXRef(IntPtr xref, string name, ref FPoint pos, ref FPoint scale, double rot, IntPtr resInsert);
        public abstract int GetCADXRefTransparency(ref float transparency);
        public abstract int SetCADXRefTransparency(float transparency);
        public abstract int CloseCAD();
        public abstract IntPtr CurrentLayoutCAD(int index, bool doChange);
        public abstract int DefaultLayoutIndex();
        public abstract string GetLayoutName(int index);
        public abstract int CADLayoutsCount();
        public abstract int DrawCAD(IntPtr hDC, ref Rect rect);
        public abstract int GetExtentsCAD(ref FRect rect);
        public abstract int CADLayerCount();
        public abstract IntPtr CADLayer(int index, ref CADData lpData);
        /// <summary>
        /// The caller supplies both the buffer and its length in chars. The filled buffer is then
        /// read back through ConvertEncodingFrom1251.
        /// </summary>
        public abstract int GetLastErrorCAD(char[] lbBuf, int size);
        public abstract int DrawCADEx(ref CADDraw lpcd);
        public abstract int CADLayerVisible(IntPtr layer, int Visible);
        public abstract int CADSetViewPort(int left, int top, int width, int height);
        public abstract int CADVisible(string lpLayerName);
        public abstract IntPtr CADWrapInstance(IntPtr TypeInfo);
        public abstract IntPtr CADGetTypeInfo(object obj);
        public abstract int CADGetTTFMode();
        public abstract int CADSetTTFMode(int mode);
        public abstract int GetAbsSizeCAD(ref float AbsWidth, ref float AbsHeight);
        public abstract int GetBoxCAD(ref FRect rect);
        public abstract int GetSnapPoint(int x, int y, ref FPoint pointInUCS, ref SnapData data);
        public abstract int SetObjectSnap(uint flags);
        public abstract int SetProcessMessagesCAD(int AIsProcess);
        public abstract int SaveCADtoFileWithXMLParams(string XmlExportParams, ProgressProc ProgressProc);
        public abstract int SaveCADWithXMLParametrs(string XmlExportParams);
        public abstract int SetBlackWhite(int cMode);
        public abstract int SetDefaultColor(int defaultColor);
        public abstract int GetNearestEntityWCS(string nearestEntityName, uint size, ref Rect r, ref IntPoint p, ref FPoint fp);
        public abstract int GetEntityBox(IntPtr entHandle, ref FRect rect);
        public abstract int SetDrawingMatrix(double[] matrix);
        public abstract double[] GetDrawingMatrix();
        public abstract string ProcessXML(string xml);
        public abstract int SetSHXOptions(string searchSHXPaths, string defaultSHXPath, string defaultSHXFont, bool useSHXFonts, bool useACADPaths);
        public abstract int CADApplyScale(Rect r);
        public abstract int GetScreenPoint(FPoint fp, ref Point sp);
        public abstract FPoint GetPointCAD(FPoint point);
        public abstract int CADScale(double s, double cx, double cy);
        public abstract int CADMove(double dx, double dy);
        public abstract int CADFitTo(float x, float y, float width, float height);
        public abstract int CADRotate(double pitch, double turn, double roll, IntPtr pcx, IntPtr pcy, IntPtr pcz);
        public abstract int CADZoom(float x, float y, float width, float height, double l, double t, double r, double b);
        public abstract int CADShowObject(IntPtr EntHandle, float x, float y, float width, float height, out FRect rect);
        public abstract FPoint CADGetDrawRectCenter(ref FPoint ASize);
    }
}
