namespace WebCAD.Data
{
    /// <summary>
    /// Print options that come with a PDF request (ext_opts, JSON): the stamp and the plotting scale
    /// </summary>
    public class ClientStampInfo
    {
        /// <summary>Print a stamp on the page: StampText, or the document name when there is no text</summary>
        public bool ShowStamp { get; set; }
        public string StampText { get; set; }
        /// <summary>Paper millimetres per drawing unit; 0 fits the drawing to the page</summary>
        public double Scale { get; set; }
    }
}
