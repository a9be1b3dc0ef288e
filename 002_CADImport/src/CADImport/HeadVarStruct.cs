/*
 * Holds the drawing's header variables, with defaults from the field initialisers and the
 * constructor. DefaultValue is one instance built with these defaults. DimVars and dimStyleVars
 * return the dimension style field by reference, so edits made through them change this object.
 */
using System;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Переменные заголовка чертежа ($...)
    /// </summary>
    [Serializable]
    public class HeadVarStruct
    {
        /// <summary>
        /// Режим вывода атрибутов ($ATTMODE)
        /// </summary>
        public enum sgAttributeMode
        {
            Off = 0,
            Normal = 1,
            All = 2
        }

        /// <summary>
        /// Every reader gets this same instance, so any change to its public fields is seen
        /// wherever DefaultValue is used.
        /// </summary>
        public static readonly HeadVarStruct DefaultValue = new HeadVarStruct();

        public byte Version;
        public int CodePage;
        public int PointDisplayMode;
        public int TileMode = 1;
        public double LScale = 1.0;
        public double PointDisplaySize;
        public double TextSize = 2.5;
        public double FilledRadius = 0.5;
        public double ELTScale = 1.0;
        public double ELWeight = -1;
        public DPoint UCSORG;
        public DPoint UCSXDir = new DPoint(1.0, 0.0, 0.0);
        public DPoint UCSYDir = new DPoint(0.0, 1.0, 0.0);
        public string DimStyle = CADConst.StrStandart;
        public string DimTextStyle = CADConst.StrStandart;
        public string TextStyle = CADConst.StrStandart;
        public string layer = "0";
        public string ELType = CADConst.StrByLayer;
        public Color color = CADConst.clByLayer;
        public bool Measurement = true;
        public InsUnitsStruct InsUnits = InsUnitsStruct.Millimeters;
        public sgAttributeMode AttributeMode = sgAttributeMode.Normal;
        public int PSLTScale = 1;
        public int LUPrec = CADConst.LUPrec;
        public bool XClipFrame;
        public DimStyleStruct DimStyleStruct;

        /// <summary>
        /// Only the listed dimension members get values here; every other member of DimStyleStruct
        /// keeps its type's default.
        /// </summary>
        public HeadVarStruct()
        {
            DimStyleStruct.AltF = -1;
            DimStyleStruct.APost = string.Empty;
            DimStyleStruct.Post = string.Empty;
            DimStyleStruct.Asz = 2.5;
            DimStyleStruct.Exe = 2.5;
            DimStyleStruct.Exo = 1.1;
            DimStyleStruct.Gap = 1.1;
            DimStyleStruct.LFac = 1;
            DimStyleStruct.Scale = 1.0;
            DimStyleStruct.Txt = 2.5;
            // Dimension line, extension line and text colours start as ByBlock, while the entity
            // colour above starts as ByLayer.
            DimStyleStruct.ClrD = CADConst.clByBlock;
            DimStyleStruct.ClrE = CADConst.clByBlock;
            DimStyleStruct.ClrT = CADConst.clByBlock;
            DimStyleStruct.Dec = 4;
            DimStyleStruct.Blk1 = 255;
            DimStyleStruct.Blk2 = 255;
            DimStyleStruct.LrBlk = 255;
            DimStyleStruct.LwD = -1;
            DimStyleStruct.LwE = -1;
        }

        /// <summary>
        /// Returns a reference to the field itself, not a copy, so assigning through DimVars or
        /// changing its members alters this object's field.
        /// </summary>
        public ref DimStyleStruct DimVars => ref DimStyleStruct;

        /// <summary>
        /// Internal alias with the same reference to the same field as DimVars.
        /// </summary>
        internal ref DimStyleStruct dimStyleVars => ref DimStyleStruct;
    }
}
