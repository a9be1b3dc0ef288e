using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;

namespace Cgm
{
    /// <summary>
    /// An exporter (ExportRenderBase) as its front end (ExportSimple) drives it, whatever its point type
    /// </summary>
    internal interface IExportRender : IDisposable
    {
        ExportSettings CADExportSettings { get; }

        void BeforeExport(Stream stream, CADImage image);

        void Draw(Graphics e, RectangleF Rect, Region visibleRegion);

        void AfterExport();
    }
}
