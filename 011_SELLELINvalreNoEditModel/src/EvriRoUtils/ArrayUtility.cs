using System;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// This is a class that does useful array functions.
    /// </summary>
    /// <typeparam name="T">The type of array element.</typeparam>
    public static class ArrayUtility<T>
    {

        /// <summary>
        /// Checks to see if two arrays are equal.
        /// </summary>
        /// <param name="array1">The first array.</param>
        /// <param name="array2">The second array.</param>
        /// <returns>True if the arrays are equal.</returns>
        public static Boolean isEqual(T[] array1, T[] array2)
        {            
            // Two null arrays are equal; exactly one null array gives false. Elements are compared
            // with Equals, so array1 must not hold null elements.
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
            else if(array1 == array2)
                return true;
                
            return false;
        }
    }
}
