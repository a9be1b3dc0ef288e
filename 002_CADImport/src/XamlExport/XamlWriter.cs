using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using CADImport;

namespace XamlExport
{
    #region Base stuff, trivial funtions

    /// <summary>
    /// Writes XAML elements and attributes to a stream.
    /// </summary>
    /// <remarks>
    /// Dispose() flushes the writer but does not close the stream.
    /// </remarks>
    internal class XamlWriter : WriterBase, IDisposable
    {
        #region Protected stuff
        /// <summary>Writer</summary>

        protected StreamWriter writer;

        #endregion

        #region protected static constants
        private const char SpaceChar = ' ';
        private const char QuoteChar = '"';
        #endregion

        #region xml constants
        private const string OpenTagFormat = "<{0} ";
        protected const string PresentationNamespace = @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""";
        private const string CloseTagFormat = "</{0}>";

        #endregion

        #region public API

        /// <summary>
        /// Constructor
        /// </summary>
        public XamlWriter(Stream stream)
        {
            // The StreamWriter uses its default encoding and buffering, so output may stay in the
            // buffer until Dispose flushes it.
            writer = new StreamWriter(stream);
        }

        /// <summary>
        /// Writes the opening tag of an element with the given attributes.
        /// </summary>
        public bool BeginContainer(string shapeName, bool isInner, params string[] values)
        {
            // Builds one line such as <Path Stroke="#FF0000" >, with every attribute followed by a
            // space.
            StringBuilder sb = new StringBuilder();

            // A null name writes nothing and returns false.
            if (shapeName != null)
            {
                sb.AppendFormat( OpenTagFormat, shapeName );
                for (int i = 0; i < values.Length; i++)
                {
                    sb.AppendFormat("{0} ", values[i]);
                }

                if (isInner)
                {
                    sb.Append(">");
                }
                else
                {
                    // isInner false adds the presentation xmlns declaration. WriteElement always
                    // passes false, so each of its elements carries the declaration too.
                    sb.AppendFormat("{0}>", PresentationNamespace);
                }

                return Write(sb.ToString());
            }

            return false;
        }

        /// <summary>
        /// Closing the last shape element
        /// </summary>
        /// <param name="shapeName">Name of the container shape</param>
        /// <returns>true: success</returns>
        public bool EndContainer(string shapeName)
        {
            // No nesting is tracked, so callers must close elements in the reverse order of
            // opening.
            return (Write(string.Format(CloseTagFormat, shapeName)));
        }

        #endregion

        #region private methods

        /// <summary>
        /// Wrapper for writing out strings, and generally for checking, since writer can be problematic.
        /// </summary>
        private bool Write(string xmlString)
        {
            bool Result;
            try
            {
                // After Dispose the writer is null, so writes return false instead of throwing.
                if (writer != null)
                {
                    writer.WriteLine(xmlString);
                    Result = true;
                }
                else
                {
                    Result = false;
                }
            }
            catch (Exception)
            {
                // Write errors are swallowed and reported only through the return value.
                Result = false;
            }
            return Result;
        }

        internal bool WriteElement(string shapeName, params string[] values)
        {
            // Writes an open tag and a separate close tag rather than a self-closing one. The
            // close tag is skipped if the open tag failed.
            bool Result = this.BeginContainer(shapeName, false, values);
            if (Result)
            {
                Result = this.EndContainer(shapeName);
            }

            return Result;
        }

        private static string GeneratePropertyValue(string propertyName, string values)
        {
            string Result;
            // A null or empty name yields an empty string, which BeginContainer still writes as a
            // bare space. The value is inserted unescaped, so callers escape text themselves.
            if ((propertyName != null) && (propertyName != string.Empty))
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}={1}", propertyName, QuoteChar);
                sb.Append(values);
                sb.Append(QuoteChar);
                Result = sb.ToString();
            }
            else
            {
                Result = string.Empty;
            }

            return Result;
        }

        private static string ConvertXmlInvariant(IFormattable valueToConvert)
        {
            return valueToConvert.ToString(null, CADConst.bno);
        }

        private static string ConvertXmlInvariant(char separatorChar, params IFormattable[] valuesToConvert)
        {

            StringBuilder Result = new StringBuilder();

            // Joins values with the separator, so (',', 3, 4) gives "3,4". At least one value is
            // required, since the last one is read by index.
            for (int i = 0; i < valuesToConvert.Length - 1; i++)
            {
                Result.AppendFormat("{0}{1}", ConvertXmlInvariant( valuesToConvert[i]), separatorChar);
            }
            Result.AppendFormat("{0}", ConvertXmlInvariant(valuesToConvert[valuesToConvert.Length - 1]));

            return Result.ToString();
        }

        private static string ConvertXmlInvariant(string propertyName, params IFormattable[] valuesToConvert)
        {
            return GeneratePropertyValue(propertyName, ConvertXmlInvariant(',', valuesToConvert));
        }

        /// <summary>
        /// Additional routine for helping out generating for common types
        /// </summary>
        private static string ConvertXmlInvariant(Point valuesToConvert)
        {
            return ConvertXmlInvariant(',', valuesToConvert.X, valuesToConvert.Y);
        }

        /// <summary>
        /// Additional routine for helping out generating for common types
        /// </summary>
        private static string ConvertXmlInvariant(DPoint valuesToConvert)
        {
            return ConvertXmlInvariant(',', valuesToConvert.X, valuesToConvert.Y, valuesToConvert.Z);
        }

        /// <summary>
        /// Additional routine for helping out generating for common types
        /// </summary>
        private static string ConvertXmlInvariant(PointF valuesToConvert)
        {
            return ConvertXmlInvariant(',', valuesToConvert.X, valuesToConvert.Y);
        }

        /// <summary>
        /// Additional routine for helping out generating for common types
        /// </summary>
        private static string ConvertXmlInvariant(PointF[] valuesToConvert)
        {
            // Points are separated by spaces and their coordinates by commas, so (1,2) and (3,4)
            // give "1,2 3,4". A null array gives an empty value; a non-null array needs at least
            // one point.
            if (valuesToConvert != null)
            {
                StringBuilder Result = new StringBuilder();

                for (int i = 0; i < valuesToConvert.Length - 1; i++)
                {
                    Result.AppendFormat("{0} ", ConvertXmlInvariant(valuesToConvert[i]));
                }
                Result.AppendFormat("{0}", ConvertXmlInvariant(valuesToConvert[valuesToConvert.Length - 1]));

                return Result.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Appends a key followed by the given points to the builder.
        /// </summary>
        private static void ConvertXmlInvariant(StringBuilder Result, string XmlKey, params PointF[] valuesToConvert)
        {
            // The key and every point are each followed by a space.
            Result.AppendFormat("{0} ", XmlKey);
            for (int i = 0; i < valuesToConvert.Length; i++)
            {
                Result.AppendFormat("{0} ", ConvertXmlInvariant(valuesToConvert[i]));
            }
        }

        #endregion

        #region Public utility functions
        /// <summary>
        /// Return XAML-XML attribute string for a list of points
        /// </summary>
        internal static string FormatPointsAttribute(string propertyName, PointF[] valuesToConvert)
        {
            return XamlWriter.GeneratePropertyValue(propertyName, XamlWriter.ConvertXmlInvariant(valuesToConvert));
        }

        /// <summary>
        /// Return XAML-XML string to write string to XAML 
        /// </summary>
        internal static string FormatStringAttribute(string propertyName, string valuesToConvert)
        {
            return XamlWriter.GeneratePropertyValue( propertyName, valuesToConvert );
        }

          /// <summary>
        /// Return XAML-XML string to write float etc...
        /// </summary>
        internal static string FormatNumberAttribute(string propertyName, IFormattable valuesToConvert)
        {
            // ("X1", 5) gives X1="5".
            return ConvertXmlInvariant(propertyName, new IFormattable[] { valuesToConvert });
        }

        /// <summary>
        /// Return XAML-XML string from Color to put to XAML
        /// </summary>
        internal static string FormatColorAttribute(string propertyName, System.Drawing.Color valuesToConvert)
        {
            // Known colours are written by name, such as "Red". Others are written as #AARRGGBB,
            // so red with alpha 0x80 gives "#80FF0000".
            return GeneratePropertyValue(propertyName, valuesToConvert.IsKnownColor ? valuesToConvert.ToKnownColor().ToString() : string.Format("#{0:X8}", valuesToConvert.ToArgb()));
        }

        /// <summary>
        /// Return XAML-XML string from Color to put to XAML
        /// </summary>
        internal static string FormatCadColorAttribute(string propertyName, CADColor valuesToConvert)
        {
            // Unlike FormatColorAttribute, no '#' prefix is written.
            return GeneratePropertyValue(propertyName, string.Format("{0:X8}", valuesToConvert));
        }

        /// <summary>
        /// Return XAML-XML string to put Point to XAML
        /// </summary>
        internal static string FormatPointAttribute(string propertyName, System.Drawing.PointF valuesToConvert)
        {
            return ConvertXmlInvariant(propertyName, new IFormattable[] { valuesToConvert.X, valuesToConvert.Y});
        }

        /// <summary>
        /// Return XAML-XML string to put a rectangle to XAML
        /// </summary>
        internal static string FormatRectAttribute(string propertyName, System.Drawing.Rectangle valuesToConvert)
        {
            // Written as x,y,width,height.
            return ConvertXmlInvariant(propertyName, new IFormattable[] { valuesToConvert.Location.X, valuesToConvert.Location.Y, valuesToConvert.Size.Width, valuesToConvert.Size.Height });
        }
        #endregion

        #region Disposing

        /// <summary>
        /// Flush the stream writer and release it
        /// </summary>
        public void Dispose()
        {
            if (writer != null)
            {
                writer.Flush();
                writer =null;
            }
        }

        #endregion
    }
    #endregion

}
