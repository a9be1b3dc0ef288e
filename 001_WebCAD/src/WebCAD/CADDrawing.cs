/*
 * Defines the abstract base for drawings: subclasses supply loading, rendering, layer and layout
 * access, and an XML command channel through ProcessXML. This base class adds reflection-based
 * creation and registration, a cached current layout index and a per-layout cache of draw
 * matrices. Text search, bounding-box lookup and entity info are built here by sending XML
 * requests to ProcessXML and parsing the XML it returns, so they only work in subclasses that
 * override it. The matrix cache is keyed by the current layout, so GetCurrentLayout runs before
 * any matrix lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Globalization;

using WebCAD;
using WebCAD.Engines;

namespace WebCAD
{
    /// <summary>
    /// The Base class of CADDrawing objects, supported by WebCAD clients
    /// </summary>
    public abstract class CADDrawing: IDisposable
    {
        /// <summary>
        /// Load a CAD drawing from a stream
        /// </summary>
        /// <param name="stream">input stream represents a file content </param>
        /// <param name="file">drawing file name with full path</param>
        /// <returns>true in case of success, false otherwise</returns>
        public abstract bool Load(System.IO.Stream stream, string file);
        /// <summary>
        /// Dispose the drawing
        /// </summary>
        public abstract void Dispose();
        public abstract void Dispose(double standby);
        /// <summary>
        /// Help function to create an instance of CADDrawing class by its type and stream
        /// </summary>
        /// <param name="type">type of CADDrawng class</param>
        /// <param name="stream">input stream represents a file content </param>
        /// <param name="file">drawing file name with full path</param>
        /// <returns></returns>
        public static CADDrawing Create(Type type, Stream stream, string file,string guid,bool create)
        {
            // Only types deriving from CADDrawing are instantiated. Activator looks for a public
            // constructor taking (Stream, string, string, bool) in that order and throws
            // MissingMethodException if the subclass has none; any other type, including null,
            // yields null.
            if (type != null && type.IsSubclassOf(typeof(CADDrawing)))
                return Activator.CreateInstance(type, new object[] { stream, file,guid,create }) as CADDrawing;
            return null;
        }
        /// <summary>
        /// function register a plugin by name, email and key
        /// </summary>
        /// <param name="name">plugin user name</param>
        /// <param name="email">plugin user e-mail address</param>
        /// <param name="key">plugin key</param>
        /// <returns>result of registration (-1 in case of error)</returns>
        protected virtual int Register(string name, string email, string key)
        {
            // Default for drawings without registration: reports failure with -1.
            return -1;

        }
        /// <summary>
        /// Help function to help registration of a CADDrawing object for specified type
        /// </summary>
        /// <param name="type">type of CADDrawing class</param>
        /// <param name="name">plugin user name</param>
        /// <param name="email">plugin user e-mail address</param>
        /// <param name="key">plugin key</param>
        /// <returns></returns>
        public static int Register(Type type, string name, string email, string key)
        {
            // Builds a throwaway instance through the parameterless constructor only to call its
            // protected Register override, and the using block disposes it right after. A null or
            // non-CADDrawing type returns -1.
            int res = -1;
            if (type != null && type.IsSubclassOf(typeof(CADDrawing)))
                using (CADDrawing cad = Activator.CreateInstance(type) as CADDrawing)
                    res = cad.Register(name, email, key);
            else
                return res;
            return res;
        }

        /// <summary>
        /// Shared lock object exposed through CanvasLock so callers can serialize work on the
        /// canvas; no method of this class locks on it.
        /// </summary>
        private object m_lock_canvas = new object();
        public object CanvasLock
        {
            get { return m_lock_canvas; }
        }

        internal virtual void ImportRedlineFigure(CADPoint ptStart, Point ptLocation, RectangleF ClipRect)
        { }

        public virtual void Init(Dictionary<string, object> data) { }
        public virtual Dictionary<string, object> GetInitData()
        {
            // Default means there is no init data.
            return null;
        }
        public virtual Bitmap GetCanvas(int width, int height)
        {
            // Default canvas is a blank bitmap of the requested size; the caller owns it and
            // disposes it.
            return new Bitmap(width, height);
        }
        public double[,] GetDefaultMatrix()
        {            
            return Utils.GetDefaultMatrix();
        }
        public int GetCurrentLayout()
        {
            // The layout index is fetched from the engine once and cached; later calls skip
            // GetCurrentLayoutInternal until SetCurrentLayout overwrites it.
            if (!m_curLayout.HasValue)
                m_curLayout = GetCurrentLayoutInternal();
            return m_curLayout.Value;
        }
        public void SetCurrentLayout(int index)
        {
            // The cache is updated before the engine, so the matrix accessors key on the new
            // layout immediately.
            m_curLayout = index;
            SetCurrentLayoutInternal(index);
        }

        public virtual void SetTimeOut(double unloadTime)
        {
        }

        public void ClearSavedDrawMatrxes(int? layout)
        {
            // null clears the stored matrices of all layouts; a value clears only that layout's
            // entry, so the next GetDrawMatrix for it asks the engine again.
            if(layout == null)
                m_mapDrawMatrixes.Clear();
            else
                m_mapDrawMatrixes.Remove(layout.Value);
        }
        public void ClearSavedDrawMatrx(bool remove)
        { 
            // With true, only the current layout's entry is dropped.
            if(remove)
                ClearSavedDrawMatrxes(GetCurrentLayout());
        }
        public double[,] LastDrawMatrix
        {
            get { return this.GetDrawMatrix(); }
        }
        public void SetDrawMatrix(double[,] matrix)
        {
            // Stored under the current layout and pushed to the engine, so a later GetDrawMatrix
            // for this layout returns this same array without asking the engine.
            m_mapDrawMatrixes[GetCurrentLayout()] = matrix;
            SetDrawMatrixInternal(matrix);
        }
        public double[,] GetDrawMatrix()
        {
            double[,] matrix = null;
            int nLayout = GetCurrentLayout();
            // On a miss the engine's matrix is fetched and cached, so the engine is queried at
            // most once per layout until the entry is cleared.
            if (!m_mapDrawMatrixes.TryGetValue(nLayout, out matrix))
            {

                matrix = GetDrawMatrixInternal();
                m_mapDrawMatrixes[nLayout] = matrix;
            }
            return matrix;
        }
        public bool HasStoredView(int layoutindex)
        { 
            // Stored views live in the same per-layout map as draw matrices, so StoreView on the
            // current layout also changes what GetDrawMatrix returns.
            return m_mapDrawMatrixes.ContainsKey(layoutindex);
        }
        public bool TryGetStoredView(int layoutindex, out double[,] matrix)
        {
            return m_mapDrawMatrixes.TryGetValue(layoutindex, out matrix);
        }
        public void StoreView(int layoutindex, double[,] matrix)
        {
            m_mapDrawMatrixes[layoutindex] = matrix;
        }
        /// <summary>
        /// Fits a rectangle with the height/width ratio of size into the canvas size_c and centres
        /// it. For size 200x100 and canvas 800x600, aspect 0.5 gives height 400, which fits, so the
        /// result is 800x400 at (0,100). For size 100x200, aspect 2 gives height 1600 &gt; 600, so
        /// width becomes 300 at (250,0).
        /// </summary>
        protected Rectangle GetImageDrawRectangle(SizeF size, Size size_c)
        {
            // calculate screen size from extents
            RectangleF rc_c = new RectangleF(0.0f, 0.0f, size_c.Width, size_c.Height);
            double aspect = 0;
            // A zero-width source is treated as square to avoid dividing by zero.
            if (size.Width != 0)
                aspect = size.Height / size.Width;
            else
                aspect = 1;
            double height = rc_c.Width * aspect;
            if (height > rc_c.Height)
                rc_c.Width = (float)(rc_c.Height / aspect);
            else
                rc_c.Height = (float)height;
            rc_c.Offset((size_c.Width - rc_c.Width) / 2, (size_c.Height - rc_c.Height) / 2);
            // Ceiling rounds each coordinate and size up to whole pixels.
            return Rectangle.Ceiling(rc_c);
        }

        public virtual Object GetInstance() { return null;}
        /// <summary>
        /// Why the drawing could not be opened (null when it opened)
        /// </summary>
        public virtual Exception Error { get; set; }
        public virtual string ProcessXML(string xml) { return null; }
        public virtual ClientSnapData GetSnapData(Rectangle r, Point p)
        {
            return new ClientSnapData(false, ObjectSnapMode.osDisabled);
        }
        public virtual List<KeyValuePair<string, object>> GetSelectedEntityInfo(float x, float y, bool isUnselect)
        {
            // Selection sends mode 37, clears the selection afterwards and passes isSelectOwner as
            // true.
            return GetEntityInfo(x, y, 37, isUnselect, true);
        }
        public virtual List<KeyValuePair<string, object>> GetTooltipEntityInfo(float x, float y)
        {
            // Tooltips send mode 1056, always clear the selection and pass isSelectOwner as false.
            return GetEntityInfo(x, y, 1056, true, false);
        }
        public void XMLIDEGetBox(ref FRect rect, bool boxCAD)
        {
            CADXml xml = new CADXml();

            // BoxCad travels as an attribute of the getbox request.
            xml["getbox"].Attr["BoxCad"] = boxCAD;
            List<double> lstCoords = CADXml.GetBox(ProcessXML(xml.ToXml()));
            // rect is only written when at least six coordinates come back, in the order left,
            // top, z1, right, bottom, z2; otherwise the caller's values are kept.
            if (lstCoords.Count > 5)
            {
                rect.Left = lstCoords[0];
                rect.Top = lstCoords[1];
                rect.Z1 = lstCoords[2];
                rect.Right = lstCoords[3];
                rect.Bottom = lstCoords[4];
                rect.Z2 = lstCoords[5];
            }
        }
        public virtual int AddXRef(CADDrawing drawing, string name, ref FPoint pos, ref FPoint scale, float rotate, IntPtr intPtr, string color)
        {
            return -1;
        }

        public virtual int GetCADXRefTransparency(ref float transparency)
        {
            return -1;
        }

        public virtual int SetCADXRefTransparency(float transparency)
        {
            return -1;
        }
        protected int LastDrawMode
        {
            get { return m_LastDrawMode; }
            set { m_LastDrawMode = value; }
        }
        public double PrintQuality
        {
            get { return m_PrintQuality; }
            set { m_PrintQuality = value; }
        }
        public bool UseSaveView
        {
            get;
            set;
        }
        public string DocumentName
        {
            get { return m_DocumentName; }
            set { m_DocumentName = value; }
        }
        public ObjectSnapFlags SnapFlags
        {
            get { return m_SnapFlags; }
            set { m_SnapFlags = value; }
        }

        public abstract bool SaveAsPDF(string fileName, int pgWidth, int pgHeight, int margin,
          RectangleF rect, int mode, string ext_opts);
        public abstract bool SaveAsDXF(string fileName);
        public virtual bool GetSizeF(out SizeF size)
        {
            // Default reports no size.
            size = SizeF.Empty;
            return false;
        }
        public virtual string File
        {
            get { return m_file; }
        }
        public virtual System.IO.Stream Stream
        {
            get { return m_OriginalStream; }
        }
        public abstract void Draw(ref Bitmap bmp, double[,] matrix, Color fc, Color bc, byte mode);
        public abstract void Draw(ref Bitmap bmp, Rectangle rect, Color fc, Color bc);
        public abstract void GetBox(out double[] min, out double[] max);
        public abstract void GetExtents(out double[] min, out double[] max);
        public virtual List<TextInfo> FindText(string str, bool is_parital = false, bool case_sensitive = false)
        {
            List<TextInfo> result = new List<TextInfo>();
            // Mode sent to the engine: 1 when case-insensitive plus 2 when partial, so a partial
            // case-insensitive search sends 3 and an exact case-sensitive one sends 0.
            int nFlags = case_sensitive ? 0 : 1;
            nFlags += is_parital ? 2 : 0;
            // The search text is XML-escaped so quotes or angle brackets in it cannot break the
            // attribute.
            string strXMl = ProcessXML("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                       "<bradedor version=\"2\">" +
                                       "<findtext value=\"" + System.Security.SecurityElement.Escape(str) + "\" mode=\"" + nFlags.ToString() + "\"/>" +
                                       "</bradedor>");
            XmlDocument document= new XmlDocument();
            // Clearing XmlResolver stops the response from pulling in external entities or DTDs.
            document.XmlResolver = null;
            document.LoadXml(strXMl);
            // Hits are collected from the first Result element only.
            collectTextFromXML(document.SelectSingleNode("bradedor/Results/Result"), str, result, is_parital);
            return result;
        }
        /// <summary>
        /// Walks the result tree depth-first. A cstText or cstMText node becomes one TextInfo and
        /// its children are not visited; any other node is recursed into. A null node, meaning no
        /// Result element, yields nothing.
        /// </summary>
        private void collectTextFromXML(XmlNode node, string str, List<TextInfo> lst, bool isTotalMatch)
        {
            if (node == null)
                return;
            if (node.Name == "cstText")
            {
                XmlAttribute attr = node.Attributes["Text"];
                add_text(lst, node, attr.Value);
                return;
            }
            if (node.Name == "cstMText")
            {
                // Keeps only the segment after the last ';' of TextValue, e.g. 'A;B;Hello' gives
                // 'Hello'; a value without ';' is used whole.
                string[] parts = node.Attributes["TextValue"].Value.Split(new char[] { ';' });
                string mtext = parts[parts.Length - 1];
                // fix mtext template ending
                if (mtext.Length > 0)
                {
                    if (mtext[mtext.Length - 1] == ';')
                        mtext = mtext.Substring(0, mtext.Length - 1);
                }
                add_text(lst, node, mtext);
                
                return;
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                collectTextFromXML(child, str, lst, isTotalMatch);
            }
        }
        private void add_text(List<TextInfo> lst, XmlNode node, string str)
        {           
            // Handle, Point and BoxCad are all required, since the indexer returns null for a
            // missing attribute. The first character of Handle is dropped and the rest parsed as
            // hex, e.g. '$1A' gives 26.
            string strHandle  = node.Attributes["Handle"].Value.Substring(1);//get rid off $ symbol
            TextInfo info = new TextInfo(UInt64.Parse(strHandle,
                                         NumberStyles.HexNumber), new FPoint(node.Attributes["Point"].Value),
                                         new FRect(node.Attributes["BoxCad"].Value), str
                                        );
            lst.Add(info);
        }
        public List<KeyValuePair<string, object>> GetEntityInfo(float x, float y, int mode, bool isUnselect, bool isSelectOwner)
        {
            List<KeyValuePair<string, object>> result = new List<KeyValuePair<string, object>>();
            
            CADXml xml = new CADXml();
            // Coordinates outside the Int32 range are reset to 0 because Convert.ToInt32 would
            // throw OverflowException. In-range values round to nearest with ties to even, so 12.5
            // becomes 12 and 13.5 becomes 14.
            if (x > 2147483647f)
                x = 0;
            if (x < -2147483648f)
                x = 0;
            if (y > 2147483647f)
                y = 0;
            if (y < -2147483648f)
                y = 0;
            // One request both selects by screen point and asks for the selection; the bool is
            // written as True or False.
            xml["command"].Attr["text"] = string.Format(CultureInfo.InvariantCulture, "SelectByScreenPoint {0} {1} {2}", Convert.ToInt32(x), Convert.ToInt32(y), isSelectOwner);
            xml["getselected"] = new CADXmlNode();
            
            string strXML = ProcessXML(xml.ToXml());
            // The selection is cleared once the engine has answered, even when the answer is
            // empty.
            if (isUnselect)
                UnSelect();
            
            if (String.IsNullOrEmpty(strXML))
                return result;

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(strXML);
            // When non-blank, the Result attribute of the command's Output is forwarded as
            // xrefpath on each follow-up get request.
            XmlNode nodeOwnerFileName = document.SelectSingleNode("bradedor/Results/Result[@Instruction='command']/Output");
            if (nodeOwnerFileName != null)
                nodeOwnerFileName = nodeOwnerFileName.Attributes["Result"];
            // A second, streaming pass finds each handle attribute on selected elements. Each one
            // triggers its own get round-trip to the engine, and all replies are flattened into
            // the same list.
            using (XmlTextReader reader = new XmlTextReader(new StringReader(strXML)))
            {
                reader.XmlResolver = null;
                reader.WhitespaceHandling = System.Xml.WhitespaceHandling.None;
                while (reader.Read())
                {
                    if (reader.Name == "selected")
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.Name == "handle")
                            {
                                // Handles are hex with an optional leading '$'; re-formatting
                                // makes them lowercase, e.g. '$1A' is sent as '$1a'.
                                ulong handle = Convert.ToUInt64(reader.Value.TrimStart(new char[] { '$' }), 16);
                                // The request object is reused, so it is cleared before each get.
                                xml.Clear(); 
                                xml["get"].Attr["Handle"] = "$" + handle.ToString("x"); // append dollar-symbol manually here instead of applying it to reader.Value
                                if (nodeOwnerFileName != null && nodeOwnerFileName.Value.Trim() != String.Empty)
                                    xml["get"].Attr["xrefpath"] = nodeOwnerFileName.Value;
                                xml["get"].Attr["Mode"] = mode.ToString();

                                strXML = ProcessXML(xml.ToXml());

                                XmlDocument document_select = new XmlDocument();
                                document_select.XmlResolver = null;
                                document_select.LoadXml(strXML);
                                XmlNode nodeAttNam = document_select.SelectSingleNode("bradedor/Results");
                                collectKeyValueFromXML(nodeAttNam, result);
                            }
                        }
                        
                    }
                }
            }

                

            return result;
        }
        /// <summary>
        /// Flattens the subtree. First come the node's own attributes as name/value pairs; then
        /// each child gives a pair of its name and Value (null for elements), followed by that
        /// child's own contents.
        /// </summary>
        private void collectKeyValueFromXML(XmlNode node, List<KeyValuePair<string, object>> lst)
        {
            foreach (XmlNode child in node.Attributes)
            {
                lst.Add(new KeyValuePair<string, object>(child.Name, child.Value));
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                lst.Add(new KeyValuePair<string, object>(child.Name, child.Value));
                collectKeyValueFromXML(child, lst);
            }
        }
        public virtual void MultiSelect(SGXMLLWPolyline figure)
        {
        }
        public virtual string SaveRedline(SGXMLEntitiesSet entities)
        {
            // The entity set's ToString output is sent to the engine as XML, and the engine's
            // reply is returned as is.
            string result = entities.ToString();
            return ProcessXML(result);
        }
        /// <summary>
        /// Print quality used until PrintQuality is set.
        /// </summary>
        private double m_PrintQuality = 0.025;
        protected string m_file = "";
        private int m_LastDrawMode;
        private string m_DocumentName;
        private ObjectSnapFlags m_SnapFlags;
        /// <summary>
        /// null until the first GetCurrentLayout or SetCurrentLayout call.
        /// </summary>
        private int? m_curLayout;
        /// <summary>
        /// Backs the Stream property for subclasses; this class never disposes it.
        /// </summary>
        protected System.IO.Stream m_OriginalStream;
        /// <summary>
        /// Get a list of layers (only names)
        /// </summary>
        /// <returns></returns>
        public abstract List<LayerData> GetLayers();
        public abstract int GetLayerColor(int index);
        public abstract int GetLayerCount();
        public abstract bool GetLayerVisible(string name);
        public abstract int GetLayoutsCount();
        public abstract string GetLayoutName(int index);
        public abstract List<LayoutData> GetLayouts();

        public abstract int GetCurrentLayoutInternal();
        public abstract void SetCurrentLayoutInternal(int index);
        public abstract void SetLayerColor(ulong handle, Color color);
        public abstract void SetLayerVisible(ulong handle, bool visible);
        public abstract ViewMode GetViewMode();
        public abstract void SetViewMode(int index);
        public abstract void Rotate(double x, double y, double z);
        public abstract void ApplyViewMode(int v);
        public abstract void SetDrawMatrixInternal(double[,] matrix);
        public abstract double[,] GetDrawMatrixInternal();
        public abstract void FitToWindow(bool isInit);
        public abstract void UnSelect();
        public abstract EntityData ZoomToEntityByHandle(UInt64 handle);
        public abstract void SetShowLineWeight(bool isShow);
        /// <summary>
        /// Draw matrix per layout index, shared by the draw-matrix accessors and the stored-view
        /// methods.
        /// </summary>
        private Dictionary<int, double[,]> m_mapDrawMatrixes = new Dictionary<int, double[,]>();
    }
}
