<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
            cad1.File = System.IO.Path.Combine(WebCAD.DrawingManager.SourcesDir,
                System.IO.Path.GetFileName(Request.QueryString["file"] ?? "sample.dxf"));
        cad1.ClientOptions["printDialog"] = cad1.GetForm(WebCAD.CADControl.DialogForm.Print);
        cad1.ClientOptions["mergeDialog"] = cad1.GetForm(WebCAD.CADControl.DialogForm.Merge);
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>WebCAD</title>
</head>
<body>
    <form runat="server">
        <cad:CADControl ID="cad1" runat="server" Service="./draw" Width="800px" Height="600px" />
    </form>
</body>
</html>
