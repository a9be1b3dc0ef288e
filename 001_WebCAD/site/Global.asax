<%@ Application Language="C#" %>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        var settings = System.Web.Configuration.WebConfigurationManager.AppSettings;
        if (!string.IsNullOrEmpty(settings["LicenseKey"]))
            WebCAD.CADControl.Register(settings["LicenseName"], settings["LicenseEmail"], settings["LicenseKey"]);
    }
</script>
