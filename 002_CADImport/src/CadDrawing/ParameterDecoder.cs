using System;

namespace CadDrawing
{
    /// <summary>Распаковка 16 bit двух значений в три.
    /// Один бит резервируется
    /// Для расчетов только 15 бит.
    /// </summary>
    internal class ParameterDecoder
    {
        internal CADImport.CGM.ParametrsFld parameters;

        public ParameterDecoder()
        {
            parameters = new CADImport.CGM.ParametrsFld();
        }

        /// <summary>
        /// Convert two bytes to three values
        /// </summary>
        /// <param name="value1">byte 1</param>
        /// <param name="value2">byte 2</param>
        public void TwoToThree(byte value1, byte value2)
        {
            // High nibble of value1: 0xAB gives 0x0A.
            parameters.Param1 = (byte)((((value1 << 8)) >> 4) >> 8);
            // Low nibble of value1 plus bits 5-7 of value2; bit 4 goes to Param3. 0xAB,0xCD gives
            // 0x5E.
            parameters.Param2 = (byte)(((((value1 << 8) + value2) >> 4) & 255) >> 1);
            // Low five bits of value2: 0xCD gives 0x0D.
            parameters.Param3 = (byte)(value2 & (31));
            parameters.Param4 = 1;
        }

        /// <summary>
        /// Convert four bytes to int value
        /// </summary>
        /// <param name="value1">byte 1</param>
        /// <param name="value2">byte 2</param>
        /// <param name="value3">byte 3</param>
        /// <param name="value4">byte 4</param>
        public int FourToOne(Byte value1, Byte value2, Byte value3, Byte value4)
        {
            // Bytes are reversed because BitConverter reads host order, so this is big-endian only
            // on little-endian hosts: 00 00 01 02 gives 258.
            return BitConverter.ToInt32(new byte[4] { value4, value3, value2, value1 }, 0);
        }

        /// <summary>
        /// Convert two bytes to single int value
        /// </summary>
        /// <param name="value1">byte 1</param>
        /// <param name="value2">byte 2</param>
        public short TwoToOne(Byte value1, Byte value2)
        {
            return BitConverter.ToInt16(new byte[2] { value2, value1 }, 0);
        }

        /// <summary>
        /// Три байта как в формате MODE3
        /// </summary>
        /// <param name="value1">byte 1</param>
        /// <param name="value2">byte 2</param>
        /// <param name="value3">byte 3</param>
        public void ThreeToTwo(Byte value1, Byte value2, Byte value3)
        {
            parameters.Parametrs = 0;
            // Low byte of value1*16 + (value2 >> 3): 0x01,0x10 gives 18.
            parameters.Param1 = (byte)((((value1 << 8) + (value2 << 1)) << 4) >> 8);
            // Low byte of value2*32 + value3: 0x01,0x05 gives 37.
            parameters.Param2 = (byte)((((value2 << 8) + (value3 << 3)) << 5) >> 8);
        }

    }

}
