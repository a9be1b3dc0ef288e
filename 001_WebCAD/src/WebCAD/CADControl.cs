/*
 * Hosts a CAD drawing viewer in an ASP.NET page as a server control that renders an empty canvas
 * and the client script that drives it. Per-instance settings live in view state under keys
 * prefixed with the control ID, while engine, font, temp-folder and print settings are forwarded
 * to the static DrawingManager. Opening a drawing, by File or LoadFromStream, registers it with
 * DrawingManager, keeps the returned DrawingID and current layout, and attaches the click handler.
 * At pre-render the control registers the embedded scripts plus a startup script that builds a
 * cad.Client for the drawing; Render then writes the styled canvas element.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Web.Script.Serialization;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace WebCAD
{
    /// <summary>
    /// Lets the control sit in a designer toolbox with a default size of 300x200 pixels; Service is
    /// the property a designer shows first.
    /// </summary>
    [DefaultProperty("Service")]
    [ToolboxData("<{0}:CADControl ID=\"CADControlID\" runat=\"server\" Height=\"200px\" Width=\"300px\"></{0}:CADControl>")]
    public class CADControl: WebControl
    {
        /// <summary>
        /// Client scripts embedded in the assembly; each member's attribute holds the resource
        /// name, which StringValue rewrites to the minified file.
        /// </summary>
        public enum Script
        {
            [CADControl.StringValue("WebCAD.Scripts.cadClient.js")]
            Client,
            [CADControl.StringValue("WebCAD.Scripts.cadInterface.js")]
            Interface,
            [CADControl.StringValue("WebCAD.Scripts.cadUtils.js")]
            Utils
        }

        /// <summary>
        /// HTML dialogs embedded in the assembly; GetForm adds a language suffix to these names
        /// before building a URL.
        /// </summary>
        public enum DialogForm
        {
            [CADControl.StringValue("WebCAD.Forms.MergeDialog.html")]
            Merge,
            [CADControl.StringValue("WebCAD.Forms.PrintDialog.html")]
            Print
        }

        /// <summary>
        /// Attaches an embedded resource name to an enum member and reads it back through
        /// reflection.
        /// </summary>
        public class StringValue : System.Attribute
        {
            private string _value;

            /// <summary>
            /// Any ".js" in the name becomes ".min.js", so "WebCAD.Scripts.cadClient.js" is stored
            /// as "WebCAD.Scripts.cadClient.min.js"; names ending in anything else, such as the
            /// .html dialogs, are kept unchanged.
            /// </summary>
            public StringValue(string value)
            {
                if (value.EndsWith(".js"))
                    _value = value.Replace(".js", ".min.js");
                else
                    _value = value;
            }

            public string Value
            {
                get { return _value; }
            }

            /// <summary>
            /// Looks up the enum member's field by name and returns the first StringValue on it, or
            /// null when the member has no such attribute.
            /// </summary>
            public static string Get(Enum value)
            {
                string output = null;
                StringValue[] attrs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(StringValue), false) as StringValue[];
                if (attrs.Length > 0)
                {
                    output = attrs[0].Value;
                }
                return output;
            }
        }  

       
        /// <summary>
        /// Extra settings that GetCADOptions serializes into the cad.Client call; callers can add
        /// entries before pre-render, and two keys are overwritten there on every render.
        /// </summary>
        private Dictionary<string, object> clientOptions = new Dictionary<string, object>();
        
        public event EntityClick EntityClickEvent;
        
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string DrawingID
        {
            get
            {
                // Null until a drawing is opened or loaded; the other drawing-bound members pass
                // this ID to DrawingManager.Get.
                return (string)ViewState[this.ID + "_DrawingID"];
            }

            set
            {
                ViewState[this.ID + "_DrawingID"] = value;
            }
        }               

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        private int CurrentLayout
        {
            get
            {
                // Reads as 0 when no drawing is open or no layout has been stored yet.
                if (DrawingID != null)
                {
                    object l = ViewState[this.ID + "_CurrentLayout"];

                    if (l != null)
                        return (int)l;
                    return 0;
                }
                return 0;
            }

            set
            {
                ViewState[this.ID + "_CurrentLayout"] = value;
            }
        }
        /// <summary>
        /// Registers a file with DrawingManager with no stream and uses the file name as the
        /// document name if none was set.
        /// </summary>
        public static DrawingState OpenDrawing(string file_name)
        {
            DrawingState ds = DrawingManager.Add(null, file_name);
            if (ds.DocumentName == null)
                ds.DocumentName = file_name;

            return ds;
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        [Localizable(true)]
        public string File
        {
            get
            {
                return (string)ViewState[this.ID + "_CADFile"];
            }
            // Saves the path first, then opens it; if opening throws, the path stays stored but
            // the exception goes into Errors and DrawingID keeps its earlier value.
            set
            {
                ViewState[this.ID + "_CADFile"] = value;
                try
                {
                    DrawingState ds = OpenDrawing(value);

                    DrawingID = ds.Id;
                    CurrentLayout = ds.Drawing.GetCurrentLayout() ;
                    UpdateEntityClickEvent();
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                }
            }
        }
        /// <summary>
        /// Exceptions caught by File and LoadFromStream; the list is created on first read and kept
        /// in view state so it survives postbacks.
        /// </summary>
        public List<Exception> Errors
        {
            get
            {
                List<Exception> ll = (List<Exception>)ViewState[this.ID + "_Errors"];
                if (ll == null)
                {
                    ll = new List<Exception>();
                    ViewState[this.ID + "_Errors"] = ll;
                }
                return ll;
            }
        }

        /// <summary>
        /// Null when no drawing is registered under DrawingID or it has no drawing object.
        /// </summary>
        public Stream Stream
        {
            get
            {
                DrawingState ds = DrawingManager.Get(DrawingID);
                if (ds != null && ds.Drawing != null)
                    return ds.Drawing.Stream;
                return null;
            }
        }

        /// <summary>
        /// Same steps as the File setter, but from a caller-supplied stream; returns null and
        /// records the exception when loading fails.
        /// </summary>
        public DrawingState LoadFromStream(Stream stream, string name)
        {
            try
            {
                DrawingState ds = DrawingManager.Add(stream, name);

                DrawingID = ds.Id;
                CurrentLayout = ds.Drawing.GetCurrentLayout();
                UpdateEntityClickEvent();

                return ds;
            }
            catch (Exception e)
            {
                Errors.Add(e);
                return null;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("./draw")]
        [Localizable(true)]
        public string Service
        {
            // Base URL of the request handler that the client script calls; it is passed to
            // cad.Client as the third argument.
            get
            {
                return (string)ViewState[this.ID + "_Service"];
            }

            set
            {
                ViewState[this.ID + "_Service"] = value;
            }
        }
        
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(60000)]
        [Localizable(true)]
        public int Timeout
        {
            get
            {
                // When nothing was stored, unboxing the missing value throws and the getter falls
                // back to 60000.
                try
                {
                    return (int)ViewState[this.ID + "_Timeout"];
                }
                catch
                {
                    return 60000;
                }
            }

            set
            {
                ViewState[this.ID + "_Timeout"] = value;
            }
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(@"C:\TEMP")]
        [Localizable(true)]
        public string TempDir
        {
            // Stored on DrawingManager, not in view state, so a value set through one control
            // applies to every control in the process; the same is true of the SHX, font and
            // print-quality properties below.
            get
            {
                return DrawingManager.TempDir;
            }

            set
            {
                DrawingManager.TempDir = value;
            }
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(@"C:\SHX")]
        [Localizable(true)]
        public string SHXSearchPaths
        {
            get
            {
                return DrawingManager.SHXSearchPaths;
            }

            set
            {
                DrawingManager.SHXSearchPaths = value;
            }
        }
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(@"C:\SHX")]
        [Localizable(true)]
        public string SHXDefaultPath
        {
            get
            {
                return DrawingManager.SHXDefaultPath;
            }

            set
            {
                DrawingManager.SHXDefaultPath = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("simplex.shx")]
        [Localizable(true)]
        public string SHXDefaultFont
        {
            get
            {
                return DrawingManager.SHXDefaultFont;
            }

            set
            {
                DrawingManager.SHXDefaultFont = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(true)]
        [Localizable(true)]
        public bool UseSHXFonts
        {
            get
            {
                return DrawingManager.UseSHXFonts;
            }

            set
            {
                DrawingManager.UseSHXFonts = value;
            }
        }

        
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(0.025)]
        [Localizable(false)]
        public double PrintQuality
        {
            get
            {
                return DrawingManager.PrintQuality;
            }

            set
            {
                DrawingManager.PrintQuality = value;
            }
        }

        public string DocumentName
        {            
            // Returns an empty string when no drawing is registered under DrawingID; the setter
            // does nothing in that case.
            get
            {
                DrawingState ds = DrawingManager.Get(DrawingID);
                if (ds != null)
                    return ds.DocumentName;
                return "";
            }

            set
            {
                DrawingState ds = DrawingManager.Get(DrawingID);
                if (ds != null)
                    ds.DocumentName = value;
            }
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue(60000)]
        [Localizable(true)]
        public bool ShowScrollBars
        {
            get
            {
                object l = ViewState[this.ID + "_ShowScrollBars"];

                // False until a value is stored.
                return l != null && (bool)l;
            }

            set
            {
                ViewState[this.ID + "_ShowScrollBars"] = value;
            }
        }

        public System.Collections.Generic.Dictionary<string, object> ClientOptions
        {
            get
            {
                return clientOptions;
            }
        }

        /// <summary>
        /// Reads and writes the snap flags on the drawing itself, so the setting lasts as long as
        /// the drawing state, not the page; osEmpty when no drawing is open.
        /// </summary>
        public ObjectSnapFlags SnapFlags
        {
            get
            {
                DrawingState ds = DrawingManager.Get(DrawingID);
                if (ds != null)
                    return ds.Drawing.SnapFlags;
                return ObjectSnapFlags.osEmpty;
            }

            set
            {
                DrawingState ds = DrawingManager.Get(DrawingID);
                if (ds != null)
                    ds.Drawing.SnapFlags = value;
            }
        }
        /// <summary>
        /// Adds this control's current EntityClickEvent handlers to the drawing state's event;
        /// handlers attached to the control later are not copied, and each call adds them again.
        /// </summary>
        public void UpdateEntityClickEvent()
        {
            DrawingState ds = DrawingManager.Get(DrawingID);
            if (ds != null)
                ds.entityClickEvent += EntityClickEvent;
        }

        public string GetForm(DialogForm form)
        {
            return GetForm(form, "");
        }

        /// <summary>
        /// Inserts the lower-cased language before the extension, so Print with no language
        /// resolves to "WebCAD.Forms.PrintDialog.eng.html", then returns a WebResource URL for that
        /// name.
        /// </summary>
        public string GetForm(DialogForm form, string lang)
        {
            string frt = CADControl.StringValue.Get(form);
            if (String.IsNullOrEmpty(lang))
                lang = "eng";
            frt = frt.Insert(frt.LastIndexOf('.'), "." + lang.ToLower());
            return this.Page.ClientScript.GetWebResourceUrl(this.GetType(), frt);
        }

        /// <summary>
        /// Default look of a black one-pixel solid border on a white background; Render writes
        /// these values as inline styles.
        /// </summary>
        public CADControl()
            : base()
        {
            BorderWidth = 1;
            BorderStyle = BorderStyle.Solid;
            BorderColor = Color.Black;
            ForeColor = Color.Black;
            BackColor = Color.White;
        }

        /// <summary>
        /// Emits JavaScript assignments that set engine name, default fonts, text styles, CORS
        /// headers and timeout on the global cad object; string values are placed in quotes, and
        /// the font style and timeout are written as bare values.
        /// </summary>
        private static void WriteEngineOptions(StringBuilder sb, int timeout)
        {
            sb.AppendLine("cad.engine = '" + DrawController.GetEngine() + "';");
            sb.AppendLine("cad.cDefaultFontFile = \"" + WebCADConsts.DefaultFontFile + "\";");
            sb.AppendLine("cad.cDefaultFontName = \"" + WebCADConsts.DefaultFontName + "\";");
            sb.AppendLine("cad.cDefaultFontStyle = " + WebCADConsts.DefaultFontStyle.ToString() + ";");
            sb.AppendLine("cad.cDefaultMeasureTextStyleName = \"" + WebCADConsts.DefaultMeasureTextStyleName + "\";");
            sb.AppendLine("cad.cDefaultRedlineTextStyleName = \"" + WebCADConsts.RedlineTextStyleName + "\";");
            sb.AppendLine("cad.cDefaultCORSAllowHeaders = \"" + WebCADConsts.DefaultCORSAllowHeaders + "\";");
            sb.AppendLine("cad.timeout = " + timeout.ToString() + ";");
        }

        /// <summary>
        /// Reads a manifest resource of this assembly as text.
        /// </summary>
        public static string GetResourceContent(string resource_name)
        {
            Assembly _assembly;
            StreamReader _textStreamReader;
            string res = "";

            _assembly = Assembly.GetExecutingAssembly();
            using (Stream _stream = _assembly.GetManifestResourceStream(resource_name))
            using (_textStreamReader = new StreamReader(_stream))
            {
                res = _textStreamReader.ReadToEnd();
            }
            return res;
        }
        public static string GetDialogCode(DialogForm dialog)
        {
            return GetResourceContent(CADControl.StringValue.Get(dialog));
        }
        /// <summary>
        /// Only the client script gets the engine options appended, using the default timeout
        /// rather than a control's Timeout, so it can be served without a page or control.
        /// </summary>
        public static string GetScriptCode(Script script)
        {
            if (script == Script.Client)
            {
                StringBuilder sb = new StringBuilder(GetResourceContent(CADControl.StringValue.Get(script)));
                sb.AppendLine();
                WriteEngineOptions(sb, WebCADConsts.DefaultTimeout);
                return sb.ToString();
            }
            else
                return GetResourceContent(CADControl.StringValue.Get(script));
        }
        /// <summary>
        /// Returns a WebResource URL for the minified script name that Page.ClientScript can
        /// include.
        /// </summary>
        public string GetScript(Script script)
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            _assembly.GetManifestResourceStream(CADControl.StringValue.Get(script));
            return this.Page.ClientScript.GetWebResourceUrl(this.GetType(), CADControl.StringValue.Get(script));
        }

        /// <summary>
        /// Builds the startup script for this control: engine options, then a cad.Client
        /// constructor call and a cad.Face attached to it.
        /// </summary>
        private string GetCADOptions()
        {
            clientOptions["bUseExtendedPrintDialog"] = WebCADConsts.UseExtendedPrintDialog;
            clientOptions["bShowScrollBars"] = ShowScrollBars;
            // A copy is serialized so that saveMatrix, added only for this render, is never stored
            // in clientOptions.
            Dictionary<string, object> dd = new Dictionary<string, object>(clientOptions);
            JavaScriptSerializer ser = new JavaScriptSerializer();
            StringBuilder sb = new StringBuilder();
            int lyt = CurrentLayout;
            DrawingState ds= DrawingManager.Get(DrawingID);
            bool redraw= false;

            if (ds != null)
            {
                int lyt_n = ds.Drawing.GetCurrentLayout();
                // If the drawing's layout changed since the last render, for example stored 0 and
                // drawing now 2, lyt becomes 2 and the last draw matrix is sent so the client can
                // restore that view.
                if (lyt != lyt_n)
                {
                    lyt = lyt_n;
                    redraw = true;
                }
                CurrentLayout = lyt;
            }
            if (redraw)
                dd["saveMatrix"] = Utils.MatrixToArrayArray(ds.Drawing.LastDrawMatrix);
            string s = ser.Serialize(dd);
            WriteEngineOptions(sb, Timeout);
            // The control ID is written unquoted, so the client receives it as a reference to the
            // element with that ID; DrawingID and Service are in single quotes.
            sb.AppendLine("\nnew cad.Client(" + this.ID + ", '" + DrawingID + "', '" + Service + "', " + lyt.ToString() + ", " + s + ");");
            sb.AppendLine(this.ID + ".cad.face = new cad.Face(" + this.ID + ".cad);");
            return sb.ToString();
        }

        protected override void OnPreRender(EventArgs e)
        {

            // Include keys are fixed, so several controls on one page share a single copy of each
            // script.
            this.Page.ClientScript.RegisterClientScriptInclude("cadClient", GetScript(Script.Client));
            this.Page.ClientScript.RegisterClientScriptInclude("cadInterface", GetScript(Script.Interface));
            this.Page.ClientScript.RegisterClientScriptInclude("cadUtils", GetScript(Script.Utils));

            // The startup key contains the control ID, so every control registers its own setup
            // block.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "cadSetup_" + this.ID, GetCADOptions(), true);

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter output)
        {
            // Only an empty canvas is written; the registered startup script finds it by this ID
            // and draws into it.
            output.AddAttribute(HtmlTextWriterAttribute.Id, this.ID);

            output.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            output.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
            output.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, BorderWidth.ToString().ToLower());
            output.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, BorderStyle.ToString().ToLower());
            // ColorTranslator.ToHtml gives a name or a hex value, lower-cased here, e.g.
            // Color.Black becomes "black".
            output.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, System.Drawing.ColorTranslator.ToHtml(BorderColor).ToLower());
            output.AddStyleAttribute(HtmlTextWriterStyle.Color, System.Drawing.ColorTranslator.ToHtml(ForeColor).ToLower());
            output.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, System.Drawing.ColorTranslator.ToHtml(BackColor).ToLower());
            output.AddStyleAttribute(HtmlTextWriterStyle.Cursor, "pointer");

            output.RenderBeginTag("canvas");
            output.RenderEndTag();
        }

        /// <summary>
        /// Passes the registration data to CADDrawing for the current engine type; any exception is
        /// turned into -1.
        /// </summary>
        public static int Register(string name, string email, string key)
        {
            try
            {
               return CADDrawing.Register(DrawingManager.EngineType, name, email, key);
            }
            catch
            { 
                return -1;
            }
        }

        #region Merge
        /// <summary>
        /// Loads the file as a second drawing state and adds it to the open drawing as an external
        /// reference with the given position, scale, rotation and color.
        /// </summary>
        public void Merge(string file, string name, WebCAD.Engines.FPoint pos, WebCAD.Engines.FPoint scale, float rotation, string color)
        {
            DrawingState ds = DrawingManager.Get(DrawingID);
            DrawingState ds1 = DrawingManager.Add(null, file);
            ds.AddXRef(ds1, name, pos, scale, rotation, color);
        }
        #endregion
    }
}
