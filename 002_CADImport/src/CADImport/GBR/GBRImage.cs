/*
 * Holds the state and settings of one Gerber image: zero suppression, absolute or incremental
 * coordinates, inch or millimetre units, an aperture table, polarity colours and the aperture
 * drawing flags. LoadFromStream picks a text encoding and hands a reader over the stream, together
 * with this image, to GerberReader. After ReadGBRData it runs Scale and then GetExtents. The
 * fields are internal and the protected properties only read or wrap them, several as complements
 * of one flag. OnEndGBRProgram raises EndGBRProgram with a final status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Collections;
using Gerber;


namespace CADImport.GBR
{
    public class Aperture
    {
        public ApertureType type;
        public ArrayList values;
        public String name;
    }

    public class GBRImage : CADImage
    {
        /// <summary>
        /// Single flag behind both LeadingZeroes and TrailingZeroes, which return opposite values,
        /// so false means trailing-zero mode.
        /// </summary>
        internal bool leadingZeroes;
        internal bool incrementalCoordinate;
        /// <summary>
        /// MillimetersMode returns the negation of this flag, so false means millimetres rather
        /// than no unit.
        /// </summary>
        internal bool inchesMode;
        internal GBRDrawStatus programStatus;
        /// <summary>
        /// A non-generic SortedList keeps its entries ordered by key, and Add with a key already
        /// present throws.
        /// </summary>
        internal SortedList apertureTable;
        internal Color darkPolarityColor;
        internal Color clearPolarityColor;
        internal bool apertureAsHatch;
        internal bool apertureDrawingMode;

        protected bool EnableAperturesDrawingMode
        {
            get
            {
                return apertureDrawingMode;
            }
            set
            {
                apertureDrawingMode = value;
            }
        }

        protected bool EnableAperturesAsHatch
        {
            get
            {
                return apertureAsHatch;
            }
            set
            {
                apertureAsHatch = value;
            }
        }

        /// <summary>
        /// Defaults: dark polarity LightSkyBlue, clear polarity Sienna, apertures not drawn as
        /// hatch, aperture drawing mode on.
        /// </summary>
        public GBRImage()
        {
			darkPolarityColor = Color.LightSkyBlue;
			clearPolarityColor = Color.Sienna;
            apertureAsHatch = false;
            apertureDrawingMode = true;
        }

        protected Color DarkPolarityColor
        {
            get
            {
                return darkPolarityColor;
            }
            set
            {
                darkPolarityColor = value;
            }
        }

        protected Color ClearPolarityColor
        {
            get
            {
                return clearPolarityColor;
            }
            set
            {
                clearPolarityColor = value;
            }
        }


        public event EndGBRProgramEventHandler EndGBRProgram;

        /// <summary>
        /// The handler runs only when one is attached; with no subscriber the call does nothing.
        /// </summary>
        public void OnEndGBRProgram(GBRDrawStatus status)
        {
            if (EndGBRProgram != null)
            {
                EndGBRProgram(status);
            }
        }

        protected GBRDrawStatus ProgramStatus
        {
            get
            {
                return programStatus;
            }
        }

        protected Boolean InchesMode
        {
            get
            {
                return this.inchesMode;
            }
        }

        protected Boolean MillimetersMode
        {
            get
            {
                return !this.inchesMode;
            }
        }

        protected Boolean IncrementalCoordinate
        {
            get
            {
                return this.incrementalCoordinate;
            }
        }

        protected Boolean LeadingZeroes
        {
            get
            {
                return this.leadingZeroes;
            }
        }

        protected Boolean TrailingZeroes
        {
            get
            {
                return !this.leadingZeroes;
            }
        }

        /// <summary>
        /// Load GBRData reading in the given the Stream
        /// </summary>
        public override void LoadFromStream(Stream str)
        {
            Encoding encode;

            // A code page value of 0 selects Encoding.Default; any other value goes to
            // Encoding.GetEncoding, which throws for a code page it does not support.
            if (CADConverter.codePageValue == 0)
                encode = Encoding.Default;
            else
                encode = Encoding.GetEncoding(CADConverter.codePageValue);

            GerberReader dwgReader = new GerberReader(new StreamReader(str, encode), this);

            // The flag is set before ReadGBRData runs, so it is in place while the data is read,
            // and this method only ever sets it to true, never clears it.
            if (CADImage.IsLoadingRestricted())
                loadingRestricted = true;

            dwgReader.ReadGBRData();
            // GetExtents comes after Scale, so the extents are taken from the image as it stands
            // after scaling.
            this.Scale();

            GetExtents();
        }

        #region Picture Elements events

        public void DrawPoint(object sender)
        {
        }

        public void DrawArc(object sender)
        {
        }

        public void DrawLine(object sender)
        {
        }
        #endregion

        /// <summary>
        /// Selects the drawing routine from aperture.type and passes the aperture's value list and
        /// the point through unchanged; any type other than these four returns without drawing.
        /// </summary>
        protected void DrawAperture(Aperture aperture, DPoint point, Brush brush)
        {
            switch (aperture.type)
            {
                default:
                    return;
                case ApertureType.Circle:
                    DrawCircle(aperture.values, point, brush);
                    return;
                case ApertureType.Obround:
                    DrawObround(aperture.values, point, brush);
                    return;
                case ApertureType.Rectangle:
                    DrawRectangle(aperture.values, point, brush);
                    return;
                case ApertureType.RegularPolygon:
                    DrawRegularPolygon(aperture.values, point, brush);
                    return;
            }
        }

        protected void DrawCircle(ArrayList values, DPoint point, Brush brush)
        {
        }

        protected void DrawRegularPolygon(ArrayList values, DPoint point, Brush brush)
        {
        }

        protected void DrawRectangle(ArrayList values, DPoint point, Brush brush)
        {
        }

        protected void DrawObround(ArrayList values, DPoint point, Brush brush)
        {
        }
    }
}
