using Cgm;

namespace CADImport.Export
{
    /// <summary>
    /// Export of a drawing to binary CGM (ISO/IEC 8632-3) through CgmExporter: the drawing fills 32767 VDC units
    /// (16-bit integer VDC; with Settings.CurvePrecision set, 32-bit VDC at the drawing's own position)
    /// </summary>
    public class CADtoCGM : ExportSimple<CGMExportSettings>
    {
        public CADtoCGM(CADImage image)
            : base(image)
        {
            Settings.SetOutputSize(1.0, short.MaxValue);
        }

        protected override void CreatePresenter()
        {
            presenter = new CgmExporter();
        }
    }
}
