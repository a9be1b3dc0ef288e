/*
 * An ASP.NET handler that takes the last URL path segment, looks it up in a fixed command table
 * and calls the matching public DrawController method through reflection. It binds that method's
 * parameters by name from the query string or the form, and writes a non-null result as serialized
 * JSON. It may add CORS headers before dispatching. Lookup, binding and invocation failures, and
 * errors stored on the drawing named by the "id" parameter, are logged and returned as JSON with
 * status 400.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Web.Script.Serialization;

namespace WebCAD
{
    /// <summary>
    /// Handles AJAX requests for drawing operations
    /// </summary>
    public class CADHandler : IHttpHandler
    {
        /// <summary>
        /// Maps the lowercase command segment to a DrawController method name. It uses the default
        /// case-sensitive comparer, so "Extents" would not match "extents" and is answered with
        /// "Unknown command".
        /// </summary>
        static Dictionary<string, string> cp = new Dictionary<string, string>();
        /// <summary>
        /// Runs once before the table is first used. The keys must stay unique, because Add throws
        /// on a duplicate.
        /// </summary>
        static CADHandler()
        {
            cp.Add("isalive", "IsAlive");
            cp.Add("sources", "GetSources");
            cp.Add("source", "SetSource");
            cp.Add("image", "GetImage");
            cp.Add("getnewmatrix", "GetNewMatrix");
            cp.Add("extents", "GetExtents");
            cp.Add("box", "GetBox");
            cp.Add("options", "GetOptions");
            cp.Add("option", "SetOptions");
            cp.Add("layers", "GetLayers");
            cp.Add("layer", "SetLayerVisible");
            cp.Add("getlayerc", "GetLayerColor");
            cp.Add("layerc", "SetLayerColor");
            cp.Add("layerca", "SetLayerColorA");
            cp.Add("layercr", "ResetLayerColor");
            cp.Add("layouts", "GetLayouts");
            cp.Add("layout", "SetLayout");
            cp.Add("info", "GetSelectedEntityInfo");
            cp.Add("entitybox", "GetEntityBox");
            cp.Add("entities", "GetEntities");
            cp.Add("inserts", "GetInserts");
            cp.Add("selectent", "SelectEntity");
            cp.Add("view", "SetView");
            cp.Add("mode", "GetView");
            cp.Add("rotate", "Rotate");
            cp.Add("setdrawingmatrix", "SetDrawingMatrix");
            cp.Add("getdrawingmatrix", "GetDrawingMatrix");
            cp.Add("saveaspdf", "SaveAsPDF");
            cp.Add("saveasdxf", "SaveAsDXF");
            cp.Add("snapdata", "GetSnapData");
            cp.Add("cliptopdf", "ClipRegionToPdf");
            cp.Add("printtopdf", "PrintToPDF");
            cp.Add("mergeaction", "MergeAction");
            cp.Add("getengine", "GetEngine");
            cp.Add("zoomentity", "ZoomToEntityByHandle");
            cp.Add("fittowindow", "FitToWindow");
            cp.Add("initdrawing", "InitDrawing");
            cp.Add("unselect", "UnSelect");
            cp.Add("findtext", "FindText");
            cp.Add("saveto", "SaveImage");
            cp.Add("xmlcmd", "ProcessXML");
            cp.Add("jsapiopen", "OpenDrawing");
            cp.Add("tooltip", "GetTooltipEntityInfo");
            cp.Add("lineweight", "SetShowLineWeight");
            cp.Add("mselect", "MultiSelect");
            cp.Add("rlsave", "SaveRedline");
        }

        /// <summary>
        /// Adds CORS headers only when the is_cross query value resolves to true. The return value
        /// reports whether that happened.
        /// </summary>
        private bool OutputCORSHeaders(HttpContext context)
        {
            HttpRequest req = context.Request;
            HttpResponse res = context.Response;
            bool is_cross = Utils.ValueOrDefault(req.QueryString.Get("is_cross"), false);
            if (is_cross)
            {
                string origin = req.Params.Get("HTTP_ORIGIN");
                if (string.IsNullOrEmpty(origin))
                    origin = req.Url.Authority;
                // Allow-Origin is emitted only for the request's own authority or an origin listed
                // in DrawingManager.CORSOrigins. With no Origin header, the origin falls back to
                // the authority and is echoed back. The remaining headers are always added once
                // is_cross is true.
                if(!string.IsNullOrEmpty(origin) && (origin == req.Url.Authority || Array.IndexOf(DrawingManager.CORSOrigins, origin) >= 0))
                    res.AddHeader("Access-Control-Allow-Origin", origin);
                res.AddHeader("Access-Control-Allow-Methods", "GET, PUT, POST, DELETE, OPTIONS");
                res.AddHeader("Access-Control-Max-Age", "1000");
                res.AddHeader("Access-Control-Allow-Headers", WebCADConsts.DefaultCORSAllowHeaders);
            }
            return is_cross;
        }

        /// <summary>
        /// With e null, this method checks the drawing for a stored error and ignores
        /// CADEngineError instances. It returns false when there is nothing to report, so the
        /// caller goes on to write its result. Otherwise it logs the error and answers with a 400
        /// JSON body.
        /// </summary>
        private bool ProcessError(HttpContext context, CADHandlerError e, string drawing_id)
        {
            HttpResponse res = context.Response;

            var ds = DrawingManager.Get(drawing_id);
            if (e == null && ds != null && ds.Drawing is CADDrawing && ((CADDrawing)ds.Drawing).Error != null && !(((CADDrawing)ds.Drawing).Error is CADEngineError))
                e = new CADHandlerError(((CADDrawing)ds.Drawing).Error);
            if (e == null)
                return false;
            JavaScriptSerializer s = new JavaScriptSerializer();
            String ss = s.Serialize(e);
            string ss2 = ": " + ss;
            if (ds != null)
                ss2 = ds.DocumentName + ss2;
            // The log line has the form newline, local time, ", CADHandler error ", the document
            // name if the drawing exists, ": " and the JSON.
            ss2 = Environment.NewLine + DateTime.Now.ToString() + ", CADHandler error " + ss2;
            res.AppendToLog(ss2);

            res.ContentType = "application/json";
            res.StatusCode = (int)System.Net.HttpStatusCode.BadRequest;
            res.Write(ss);
            return true;
        }

        public bool IsReusable
        {
            get
            {
                // A new handler instance serves each request.
                return false;
            }
        }
        /// <summary>
        /// Handle AJAX query from client
        /// </summary>
        /// <param name="context"></param>
        public virtual void ProcessRequest(HttpContext context)
        {
            HttpRequest req = context.Request;
            HttpResponse res = context.Response;
            JavaScriptSerializer s = new JavaScriptSerializer();

            string drawing_id = "";
            try
            {
                OutputCORSHeaders(context);
                // Other verbs, such as an OPTIONS preflight, get only the CORS headers and an
                // empty body.
                if (req.RequestType == "GET" || req.RequestType == "POST")
                {
                    Type t = typeof(DrawController);
                    string m = string.Empty;
                    // For example, a path ending in "/extents" yields "extents", which maps to
                    // GetExtents. A trailing slash leaves "/" as the segment, so no command
                    // matches.
                    string is_command = req.Url.Segments[req.Url.Segments.Length - 1];

                    if (cp.TryGetValue(is_command, out m))
                    {
                        MethodInfo method = t.GetMethod(m);
                        if (method != null)
                        {
                            ParameterInfo[] ps = method.GetParameters();
                            List<object> values = new List<object>();
                            // The query string is checked before the form. A non-empty value is
                            // converted with the invariant culture, so "1.5" parses the same on
                            // any server culture. A missing or empty optional parameter takes its
                            // default. A missing required parameter adds nothing, and the count
                            // check below then fails. A failed conversion throws and is caught at
                            // the end.
                            foreach (ParameterInfo p in ps)
                            {
                                string val = req.QueryString.Get(p.Name);
                                if (val == null)
                                    val = req.Form.Get(p.Name);
                                if (!String.IsNullOrEmpty(val))
                                    values.Add(Convert.ChangeType(val, p.ParameterType, CultureInfo.InvariantCulture));
                                else if (p.IsOptional)
                                    values.Add(p.DefaultValue);
                                // The raw value is kept, so drawing_id is null when no id was
                                // supplied.
                                if (p.Name == "id")
                                    drawing_id = val;
                            }
                            if (values.Count == ps.Length)
                            {
                                object retVal = method.Invoke(this, values.ToArray());
                                GetImageDelegate d = new GetImageDelegate(DrawController.GetImage);
                                // GetImage skips the stored-error check. Other methods write their
                                // result only when ProcessError finds no drawing error, and a null
                                // result writes nothing.
                                if (retVal != null && (method == d.Method || !ProcessError(context, null, drawing_id)))
                                {
                                    res.ContentType = "text/html";
                                    res.Write(s.Serialize(retVal));
                                }
                            }
                            else
                                ProcessError(context, new CADHandlerError("Invalid is parameters count"), drawing_id);
                            // Returning here skips the "Unknown command" branch, because the
                            // method was found and handled.
                            return;
                        }
                        else
                            ProcessError(context, new CADHandlerError("Method does not support"), drawing_id);
                    }
                    else
                        ProcessError(context, new CADHandlerError("Unknown command"), drawing_id);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a conversion failure or a TargetInvocationException
                // from the invoked method, is reported as a 400 JSON error.
                ProcessError(context, new CADHandlerError(e), drawing_id);
            }
        }
    }

}
