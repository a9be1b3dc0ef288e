/*
 * Reads the group codes of a line type table record into its dash pattern. Code 49 starts a new
 * element and adds it to the line type's Lines, and the codes after it fill the fields of element
 * up to the next 49. Codes not listed in the switch go to the shared table-record handling.
 */
using System;
using CADImport;

namespace CadLoading
{
    /// <summary>
    /// Тип линии (LTYPE): элементы шаблона начинаются с 49 (длина штриха)
    /// </summary>
    internal class LineTypeLoader : StyleLoaderBase
    {
        /// <summary>
        /// The value most recently created by code 49; codes 74, 75, 340, 46, 50, 44, 45 and 9
        /// write into it.
        /// </summary>
        private LTypeElementStruct element;

        internal override void ReadRecord(GroupCode r)
        {
            switch (r.Code)
            {
                case 49:
                    // Each 49 creates a fresh element from 1.0 and adds it to Lines at once, so
                    // dash order follows the order of the codes.
                    element = new LTypeElementStruct(1.0);
                    element.Dash = r.DoubleValue;
                    ((CADLineType)dlp).Lines.Add(element);
                    return;
                case 74:
                    // Only bits 1 and 2 of the flags are kept: 7 gives 6, 5 gives 4.
                    element.ComplexType = (byte)(r.IntValue & 6);
                    return;
                case 75:
                    element.ShapeNumber = (ushort)r.IntValue;
                    return;
                case 340:
                    element.StyleHandle = r.ULongValue;
                    return;
                case 46:
                    element.Scale = r.DoubleValue;
                    return;
                case 50:
                    element.Rotation = r.DoubleValue;
                    return;
                case 44:
                    element.XOffset = r.DoubleValue;
                    return;
                case 45:
                    element.YOffset = r.DoubleValue;
                    return;
                case 9:
                    element.Text = r.Value;
                    return;
            }
            base.ReadRecord(r);
        }
    }
}
