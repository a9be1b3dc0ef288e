using Cgm;

namespace CADImport.Export
{
    /// <summary>
    /// Export of a drawing to HP-GL/2 (with the PJL job header unless Settings.IgnoreCmd holds PJL) through
    /// HpglPainter: a drawing unit is taken as a millimetre, written in plotter units (1 plu = 0.025 mm)
    /// </summary>
    public class CADtoHPGL : ExportSimple<HPGLExportSettings>
    {
        /// <summary>Plotter units per millimetre</summary>
        public const double PlotterUnitsPerMM = 40.0;

        public CADtoHPGL(CADImage image)
            : base(image)
        {
            Settings.SetOutputSize(PlotterUnitsPerMM, 0.0);
        }

        protected override void CreatePresenter()
        {
            presenter = new HpglPainter();
        }
    }
}
