namespace CADImport.Export
{
    /// <summary>Stores margins to print.</summary>
    public struct PDFMargins
    {
        /// <summary>Left margin.</summary>
        public double Left;

        /// <summary>Upper margin.</summary>
        public double Top;

        /// <summary>Right margin.</summary>
        public double Right;

        /// <summary>Lower margin.</summary>
        public double Bottom;

        /// <summary>Uses margins.</summary>
        public bool Enabled;

        /// <summary>Create an instance <see cref="PDFMargins"/> class.</summary>
        /// <param name="left">Left margin.</param>
        /// <param name="top">Upper margin.</param>
        /// <param name="right">Right margin.</param>
        /// <param name="bottom">Lower margin.</param>
        /// <param name="enabled">Uses margins.</param>
        public PDFMargins(double left, double top, double right, double bottom, bool enabled)
        {
            // A struct constructor must assign every field.
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            Enabled = enabled;
        }

        /// <summary>Gets horizontal size of margins.</summary>
        public double Width { get { return Right + Left; } }
        /// <summary>Gets vertical size of margins.</summary>
        public double Height { get { return Bottom + Top; } }

    }
}
