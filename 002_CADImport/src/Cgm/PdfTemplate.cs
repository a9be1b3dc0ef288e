using System;

namespace Cgm
{
    /// <summary>Contains the basic methods for working with the Portable Document Format (PDF).</summary>
    abstract class PdfTemplate
    {
        #region PDF Verbs

        /// <summary>PDF bof.</summary>
        static public readonly string[] PDFHead;

        /// <summary>PDF eof.</summary>
        static public readonly string[] PDFFoot = 
		{
			"trailer <<",
            "",
            "/Root 1 0 R",
			"/Info 3 0 R",
            ">>",
            "startxref",
			"",
            "%%EOF",
		};
        static PdfTemplate()
        {
            // The header stops at /Kids, so the writer must follow it with the page reference
            // array and close the Pages object.
            PDFHead = new string[]{
				"%PDF-1.4",
				"1 0 obj",
				"<< /Type /Catalog",
				"/Pages 2 0 R",
				">>",
				"endobj",
				"2 0 obj",
				"<< /Type /Pages",
				"/Kids"
			};
        }
        #endregion PDF Verbs

        /// <summary>
        /// Abstract; only subclasses create instances.
        /// </summary>
        protected PdfTemplate()
        {
        }
    }
}
