namespace App.Registration
{
    /// <summary>
    /// A 32-bit value as two 16-bit words
    /// </summary>
    internal struct LongWord
    {
        /// <summary>Low word</summary>
        public ushort word0;
        /// <summary>High word</summary>
        public ushort word1;

        public LongWord(int value)
        {
            word0 = (ushort)value;
            word1 = (ushort)(value >> 16);
        }
    }
}
