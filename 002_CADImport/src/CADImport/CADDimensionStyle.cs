/*
 * Holds the settings of one dimension style. Nearly every property reads or writes a field of the
 * dimStyleVars block, while the text style is kept as a separate reference. The constructor sets
 * the standard dimension style handle and loads default values through InitDimProperties(null).
 * Later calls to InitDimProperties reload the block from a header. AssignEntity copies another
 * style's base data, name, block and text style into this one.
 */
using System;
using System.Drawing;

namespace CADImport
{
    [Serializable]
    public class CADDimensionStyle : CADPenTableItem
    {
        /// <summary>
        /// Text style used by this dimension style; InitDimProperties resets it to null, so assign
        /// it after any call there.
        /// </summary>
        private CADStyle fTextStyle = null;
        /// <summary>
        /// Backing block for the DIM* and size properties; an arrow block field holding 255 means
        /// the shared Blk value is used instead.
        /// </summary>
        private DimStyleStruct dimStyleVars;
        public override void Dispose()
        {
            // Releases the text style reference before the base class disposes its own state.
            fTextStyle = null;
            base.Dispose();
        }
        public void InitDimProperties(HeadVarStruct header)
        {
            // With no header, a freshly built HeadVarStruct supplies its default dimension values
            // instead.
            if (header == null)
            {
                HeadVarStruct vars = new HeadVarStruct();
                dimStyleVars = vars.dimStyleVars;
                vars = null;
            }
            else
            {
                dimStyleVars = header.dimStyleVars;
            }
            // Clearing the text style here means a previously assigned style is lost on each
            // reinitialisation.
            fTextStyle = null;
        }
        public byte ArrowType1
        {
            get
            {
                // 255 marks the first arrow as unset, so it falls back to the common arrow block
                // Blk; for example, Blk1 = 255 and Blk = 3 returns 3.
                return (dimStyleVars.Blk1 != 255) ? dimStyleVars.Blk1 : dimStyleVars.Blk;
            }
            set
            {
                // Indices up to and including cArrowBlocks.Length are stored, and anything larger
                // becomes 255, which makes the getter fall back to Blk. With 20 entries, 20 is
                // kept and 21 is stored as 255.
                if (value <= CADConst.cArrowBlocks.Length)
                {
                    dimStyleVars.Blk1 = value;
                }
                else
                {
                    dimStyleVars.Blk1 = 255;
                }
            }
        }
        public byte ArrowType2
        {
            get
            {
                // Same fallback as ArrowType1, applied to the second arrow.
                return (dimStyleVars.Blk2 != 255) ? dimStyleVars.Blk2 : dimStyleVars.Blk;
            }
            set
            {
                if (value <= CADConst.cArrowBlocks.Length)
                {
                    dimStyleVars.Blk2 = value;
                }
                else
                {
                    dimStyleVars.Blk2 = 255;
                }
            }
        }
        public byte ArrowTypeL
        {
            get
            {
                // Same 255 fallback to Blk as the other arrow properties, applied to LrBlk.
                return (dimStyleVars.LrBlk != 255) ? dimStyleVars.LrBlk : dimStyleVars.Blk;
            }
            set
            {
                if (value <= CADConst.cArrowBlocks.Length)
                {
                    dimStyleVars.LrBlk = value;
                }
                else
                {
                    dimStyleVars.LrBlk = 255;
                }
            }
        }
        
        public Color DIMCLRD
        {
            get { return dimStyleVars.ClrD; }
            set { dimStyleVars.ClrD = value; }
        }

        public Color DIMCLRE
        {
            get { return dimStyleVars.ClrE; }
            set { dimStyleVars.ClrE = value; }
        }

        public Color DIMCLRT
        {
            get { return dimStyleVars.ClrT; }
            set { dimStyleVars.ClrT = value; }
        }

        public int DIMDEC
        {
            get { return dimStyleVars.Dec; }
            set { dimStyleVars.Dec = value; }
        }

        public double DIMLFAC
        {
            get { return dimStyleVars.LFac; }
            set { dimStyleVars.LFac = value; }
        }
        
        public double DIMLWD
        {
            get { return dimStyleVars.LwD; }
            set { dimStyleVars.LwD = value; }
        }

        public double DIMLWE
        {
            get { return dimStyleVars.LwE; }
            set { dimStyleVars.LwE = value; }
        }

        public int DIMTIX 
        { 
            get { return dimStyleVars.Tix; }
            set { dimStyleVars.Tix = value; }
        }

        public bool DIMTIH
        {
            get { return dimStyleVars.Tih; }
            set { dimStyleVars.Tih = value; }
        }

        public bool DIMTOH
        {
            get { return dimStyleVars.Toh; }
            set { dimStyleVars.Toh = value; }
        }

        public bool DIMSD1
        {
            get { return dimStyleVars.SD1; }
            set { dimStyleVars.SD1 = value; }
        }

        public bool DIMSD2
        {
            get { return dimStyleVars.SD2; }
            set { dimStyleVars.SD2 = value; }
        }

        public bool DIMSE1
        {
            get { return dimStyleVars.SE1; }
            set { dimStyleVars.SE1 = value; }
        }

        public bool DIMSE2
        {
            get { return dimStyleVars.SE2; }
            set { dimStyleVars.SE2 = value; }
        }

        public CADStyle TextStyle 
        { 
            get { return fTextStyle; }
            set { fTextStyle = value; }
        }

        public DimTextPosVert TextPosVert 
        {
            // Tad is kept as a byte, so the enum value is converted on each read and write.
            get { return (DimTextPosVert)dimStyleVars.Tad; }
            set { dimStyleVars.Tad = (byte)value; }
        }

        public double Scale 
        { 
            get { return dimStyleVars.Scale; }
            set { dimStyleVars.Scale = value; }
        }

        public double SizeCenterMark 
        { 
            get { return dimStyleVars.Cen; }
            set { dimStyleVars.Cen = value; }
        }

        public double ArrowSize 
        { 
            get { return dimStyleVars.Asz; }
            set { dimStyleVars.Asz = value; }
        }

        public double ExtLineExt 
        { 
            get { return dimStyleVars.Exe; }
            set { dimStyleVars.Exe = value; }
        }

        public double ExtLineOffset 
        { 
            get { return dimStyleVars.Exo; }
            set { dimStyleVars.Exo = value; }
        }

        public double TextOffset 
        { 
            get { return dimStyleVars.Gap; }
            set { dimStyleVars.Gap = value; }
        }

        public double TextHeight 
        { 
            get { return dimStyleVars.Txt; }
            set { dimStyleVars.Txt = value; }
        }

        public CADDimensionStyle():base()
        {
            // Each new instance starts with the standard dimension style handle and the default
            // block values of a blank header.
            PenTableHandle = CADConst.cStandardDimStyleHandle;
            InitDimProperties(null);
        }

        public override void AssignEntity(CADEntity source)
        {
            // Base data is copied first; the style-specific fields below are copied only when the
            // source is also a CADDimensionStyle, otherwise only the base part changes.
            base.AssignEntity(source);
            if (source is CADDimensionStyle)
            {
                CADDimensionStyle asource = source as CADDimensionStyle;
                Name = asource.Name;
                // Taking the whole block brings over all arrow, colour, flag and size settings,
                // including those not reassigned individually below.
                dimStyleVars = asource.dimStyleVars;
                ArrowSize = asource.ArrowSize;
                ExtLineOffset = asource.ExtLineOffset;
                ExtLineExt = asource.ExtLineExt;
                DIMDEC = asource.DIMDEC;
                DIMLFAC = asource.DIMLFAC;
                TextPosVert = asource.TextPosVert;
                DIMTIX = asource.DIMTIX;
                TextHeight = asource.TextHeight;
                // TextStyle lives outside the block, so it needs this separate assignment.
                TextStyle = asource.TextStyle;
                SizeCenterMark = asource.SizeCenterMark;
                TextOffset = asource.TextOffset;
                TextPosVert = asource.TextPosVert;                
            }
        }
    }

}
