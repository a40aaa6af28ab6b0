namespace SELLELIN.Tools
{
    /// <summary>
    /// Tests on flag enums given as ints.
    /// </summary>
    public static class BitwiseEnumUtility
    {
        /// <summary>
        /// The bit at index of a byte, index 0 being the most significant bit.
        /// </summary>
        public static bool GetBit(this byte b, int index)
        {
            return (b & (0x80 >> index)) != 0;
        }

        /// <summary>
        /// True when every flag of subset is also set in set.
        /// </summary>
        public static bool IsSubset(int subset, int set)
        {
            return (subset & set) == subset;
        }
    }
}
