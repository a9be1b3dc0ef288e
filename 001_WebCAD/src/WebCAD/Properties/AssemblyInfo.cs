using System.Reflection;
using System.Web.UI;

[assembly: AssemblyTitle("WebCAD")]
[assembly: AssemblyVersion("1.0.0.0")]

[assembly: WebResource("WebCAD.Scripts.cadClient.min.js", "text/javascript")]
[assembly: WebResource("WebCAD.Scripts.cadInterface.min.js", "text/javascript")]
[assembly: WebResource("WebCAD.Scripts.cadUtils.min.js", "text/javascript")]
[assembly: WebResource("WebCAD.Forms.MergeDialog.html", "text/html")]
[assembly: WebResource("WebCAD.Forms.MergeDialog.eng.html", "text/html")]
[assembly: WebResource("WebCAD.Forms.PrintDialog.html", "text/html")]
[assembly: WebResource("WebCAD.Forms.PrintDialog.eng.html", "text/html")]
