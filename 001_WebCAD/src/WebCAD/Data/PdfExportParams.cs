/*
 * Holds the settings of one PDF export and turns them into the XML text that the native engine
 * reads. ToRootNode builds a document whose root, ExportParams, carries Format and FileName as
 * attributes. Every other setting becomes a child element, and the clip rectangle and the plotting
 * scale are nested groups. The helper Add creates each element and writes its value with the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Xml;
using WebCAD.Engines;

namespace WebCAD.Data
{
    /// <summary>
    /// Parameters of a PDF export, given to the engine as the XML API document &lt;ExportParams&gt;
    /// </summary>
    public class PdfExportParams
    {
        public string FileName, Format, LayoutNameExportMode, Author, Quality, UseExtentsFromPlotSettings;
        public int ClipMode, PageHeight, PageWidth, Margin, LayoutExportMode, DrawMode;
        public double LineWeightScale;
        /// <summary>The part of the view to export (Left, Top, Right, Bottom), as ClipMode says</summary>
        public FRect ClipRect;
        public PrintScaleInfo PlottingScale;

        /// <summary>
        /// &lt;ExportParams Format=".." FileName=".."&gt; with one element per parameter ('.' as decimal separator)
        /// </summary>
        public string ToRootNode()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("ExportParams");
            doc.AppendChild(root);
            root.SetAttribute("Format", Format);
            root.SetAttribute("FileName", FileName);
            Add(root, "ClipMode", ClipMode);
            // A null value gives an empty element that only serves as the parent of the four
            // sides.
            XmlElement clip = Add(root, "ClipRect", null);
            Add(clip, "Left", ClipRect.Left);
            Add(clip, "Top", ClipRect.Top);
            Add(clip, "Right", ClipRect.Right);
            Add(clip, "Bottom", ClipRect.Bottom);
            Add(root, "PageWidth", PageWidth);
            Add(root, "PageHeight", PageHeight);
            Add(root, "Margin", Margin);
            Add(root, "LayoutExportMode", LayoutExportMode);
            Add(root, "LayoutNameExportMode", LayoutNameExportMode);
            Add(root, "Author", Author);
            Add(root, "Quality", Quality);
            Add(root, "LineWeightScale", LineWeightScale);
            Add(root, "UseExtentsFromPlotSettings", UseExtentsFromPlotSettings);
            Add(root, "DrawMode", DrawMode);
            XmlElement scale = Add(root, "PlottingScale", null);
            // PlottingScale has to be set before the call, because its Scale and Stamp are read
            // here without a null check.
            Add(scale, "Scale", PlottingScale.Scale);
            Add(scale, "Stamp", PlottingScale.Stamp);
            // No XML declaration is added, so the string begins directly with the ExportParams
            // element.
            return doc.OuterXml;
        }

        private static XmlElement Add(XmlElement parent, string name, object value)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            // A null value, such as an unset string field, leaves the element empty instead of
            // dropping it, so the element is still written.
            if (value != null)
                e.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            parent.AppendChild(e);
            return e;
        }
    }
}
