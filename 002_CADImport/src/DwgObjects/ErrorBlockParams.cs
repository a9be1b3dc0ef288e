/*
 * Generate throws unless m gives a 255-entry block and errs is at most 8. It then sets parity to
 * twice errs and DSize to the rest: errs 8 gives 16 parity and 239 data.
 */
namespace DwgObjects
{
    using System;

    internal class ErrorBlockParams
    {
        private uint dataSize;
        private uint parityCount;
        private uint errorCount;

        public uint DSize
        {
            get
            {
                return this.dataSize;
            }
        }

        public void Generate(char[] cP, uint m, uint errs)
        {
            uint blockSize = (1u << (int)m) - 1u;
            if (blockSize != 255u)
            {
                throw new Exception("Block size error");
            }

            if (errs > 8u)
            {
                throw new Exception("Block size error");
            }

            this.errorCount = errs;
            this.parityCount = this.errorCount << 1;
            this.dataSize = blockSize - this.parityCount;
        }
    }
}
