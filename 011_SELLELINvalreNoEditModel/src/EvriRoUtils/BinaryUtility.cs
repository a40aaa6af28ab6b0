using System;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// This class does useful binary operations
    /// </summary>
    public static class BinaryUtility
    {
        /// <summary>
        /// What direction to perform the operation.
        /// </summary>
        public enum Origin { Left, Right };

        /// <summary>
        /// Gets the bit at the given index at the given direction
        /// </summary>
        /// <param name="b">The byte whose bit we will look at.</param>
        /// <param name="index">The index of the bit.</param>
        /// <param name="dir">The direction to go.</param>
        /// <returns>True if the bit is 1, false if it is 0.</returns>
        public static Boolean GetBit(this Byte b, int index, Origin dir)
        {
            byte mask = 0x01;

            if (dir == Origin.Left)
            {
                index = 7 - index;
            }

            mask <<= index;
            return ((b & mask) != 0);
        }

        /// <summary>
        /// Sets the bit at the index to the value header
        /// </summary>
        /// <param name="b">The byte whose bit we will set.</param>
        /// <param name="index">The index of the bit to set.</param>
        /// <param name="dir">The direction to go to set the bit.</param>
        /// <param name="value">The new value of the bit.</param>
        public static void SetBit(ref this Byte b, int index, Origin dir, Boolean value)
        {
            byte mask = 0x01;

            if (dir == Origin.Left)
            {
                index = 7 - index;
            }

            mask <<= index;
            b = value ? (byte)(b | mask) : (byte)(b & ~mask);
        }

    }
}
