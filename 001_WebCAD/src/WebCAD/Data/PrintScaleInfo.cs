namespace WebCAD.Data
{
    /// <summary>
    /// The plotting scale and the stamp of a PDF export
    /// </summary>
    public class PrintScaleInfo
    {
        public PrintScaleInfo(ClientStampInfo info, string documentName)
        {
            Scale = info.Scale;
            Stamp = !info.ShowStamp ? string.Empty : string.IsNullOrEmpty(info.StampText) ? documentName : info.StampText;
        }

        /// <summary>Paper millimetres per drawing unit; 0 fits the drawing to the page</summary>
        public double Scale { get; private set; }
        /// <summary>Text stamped on the page ("" for none)</summary>
        public string Stamp { get; private set; }
    }
}
