/*
 * Fills a CADDimensionStyle from the group pairs of a DIMSTYLE table record. ReadCode drops code 5
 * and passes every other pair down the base chain, which ends in ReadRecord. ReadRecord copies the
 * codes it recognises into dimension-style properties, then always hands the pair to the base
 * ReadRecord, so both see each pair.
 */
using System;
using CADImport;

namespace CadLoading
{
    /// <summary>
    /// Размерный стиль (DIMSTYLE): переменные DIM*; дескриптор в 105, код 5 - имя блока стрелки
    /// </summary>
    internal class DimStyleLoader : StyleLoaderBase
    {
        /// <summary>
        /// The base ReadCode takes the handle from 5 or 105 and also routes the pair into the
        /// cells, so skipping it keeps a code 5 value out of the handle and out of every cell; the
        /// handle then comes from 105.
        /// </summary>
        internal override void ReadCode(GroupCode r)
        {
            if (r.Code != 5)
                base.ReadCode(r);
        }

        internal override void ReadRecord(GroupCode r)
        {
            // The cast relies on dlp being bound to a CADDimensionStyle, as Create does for
            // DIMSTYLE; any other entity type throws InvalidCastException.
            CADDimensionStyle style = (CADDimensionStyle)dlp;
            switch (r.Code)
            {
                case 6:
                    // Codes 6 and 7 carry arrow block names as text, which the converter turns
                    // into arrow numbers.
                    style.ArrowType1 = r.dkw.GetArrowTypeByName(r.Value, 255);
                    break;
                case 7:
                    style.ArrowType2 = r.dkw.GetArrowTypeByName(r.Value, 255);
                    break;
                case 40:
                    style.Scale = r.DoubleValue;
                    break;
                case 41:
                    style.ArrowSize = r.DoubleValue;
                    break;
                case 42:
                    style.ExtLineOffset = r.DoubleValue;
                    break;
                case 44:
                    style.ExtLineExt = r.DoubleValue;
                    break;
                case 73:
                    // Flag codes become true for any nonzero integer, so 1 and -1 both set the
                    // flag.
                    style.DIMTIH = r.IntValue != 0;
                    break;
                case 74:
                    style.DIMTOH = r.IntValue != 0;
                    break;
                case 75:
                    style.DIMSE1 = r.IntValue != 0;
                    break;
                case 76:
                    style.DIMSE2 = r.IntValue != 0;
                    break;
                case 77:
                    style.TextPosVert = (DimTextPosVert)r.IntValue;
                    break;
                case 140:
                    style.TextHeight = r.DoubleValue;
                    break;
                case 141:
                    style.SizeCenterMark = r.DoubleValue;
                    break;
                case 144:
                    style.DIMLFAC = r.DoubleValue;
                    break;
                case 147:
                    style.TextOffset = r.DoubleValue;
                    break;
                case 174:
                    style.DIMTIX = r.IntValue;
                    break;
                case 176:
                    // Color codes go through CADConverter.IntToColor, the same conversion Apply
                    // uses for code 62.
                    style.DIMCLRD = CADConverter.IntToColor(r.IntValue);
                    break;
                case 177:
                    style.DIMCLRE = CADConverter.IntToColor(r.IntValue);
                    break;
                case 178:
                    style.DIMCLRT = CADConverter.IntToColor(r.IntValue);
                    break;
                case 271:
                    style.DIMDEC = r.IntValue;
                    break;
                case 281:
                    style.DIMSD1 = r.IntValue != 0;
                    break;
                case 282:
                    style.DIMSD2 = r.IntValue != 0;
                    break;
                case 340:
                    // A zero handle, a missing style table or an entry that is not a CADStyle
                    // gives a null TextStyle.
                    style.TextStyle = r.TextStyleByHandle(r.ULongValue);
                    break;
            }
            // This runs for every code, including those handled above, so the base cells also
            // receive them.
            base.ReadRecord(r);
        }
    }
}
