namespace WebCAD
{
    public static class WebCADConsts
    {
        public const string DefaultCORSAllowHeaders = "Origin, X-Requested-With, Content-Type, Accept";
        public const string DefaultFontFile = "arial.ttf";
        public const string DefaultFontName = "Arial";
        /// <summary>Font style flags of redline/measure texts (0 = regular); written raw into the client script</summary>
        public const int DefaultFontStyle = 0;
        public const string DefaultMeasureTextStyleName = "WebCAD_measureStyle";
        public const string RedlineTextStyleName = "WebCAD_redlineStyle";
        /// <summary>Client request timeout, ms</summary>
        public const int DefaultTimeout = 60000;
        /// <summary>Wait between polls of a CAD service stream, ms</summary>
        public const int cnstDefaultWebOpTimeout = 100;
        public const bool UseExtendedPrintDialog = false;
        public const float XRefTransparency = 0.5f;
    }
}
