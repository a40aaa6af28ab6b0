using System;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Array helpers for the device model (the counterpart of EditModel's ArrayUtility).
    /// </summary>
    /// <typeparam name="T">The type of array element.</typeparam>
    public static class ArrayUtility<T>
    {
        /// <summary>
        /// Two null arrays are equal; exactly one null array gives false. Elements are compared
        /// with Equals.
        /// </summary>
        public static Boolean AreEqual(T[] array1, T[] array2)
        {
            if ((array1 != null) && (array2 != null))
            {
                if (array1.Length == array2.Length)
                {
                    for (int i = 0; i < array1.Length; i++)
                    {
                        if (!array1[i].Equals(array2[i]))
                            return false;
                    }
                    return true;
                }
            }
            else if (array1 == array2)
                return true;

            return false;
        }
    }
}
