using System;

namespace SELLELIN.Tools.Utilities
{
    /// <summary>
    /// Addition functionality for the int primitive data type.
    /// </summary>
	public static class IntUtility
	{
        /// <summary>
        /// Performs a specified action x number of times, where x is the extended value.
        /// </summary>
        /// <param name="num">Extended int value.</param>
        /// <param name="action">Action to perform x times.</param>
        public static void Times(this int num, Action action)
        {
        	// A zero or negative count performs no action.
        	for (int n = 0; n < num; n++)
            {
            	action();
            }
	    }

        /// <summary>
        /// Performs a specified action x number of times, where x is the extended value.
        /// The integer paramater corresponds to where in the iteration the
        /// specified action is at.  For example, .Times( num => Console.Write("{0},", num) )
        /// will print "0,1,2,..."
        /// </summary>
        /// <param name="num">Extended int value.</param>
        /// <param name="action">Action to perform x times.</param>
        public static void Times(this int num, Action<int> action)
        {
            // Indices run from 0 to num-1: 3.Times(a) calls a(0), a(1), a(2).
            for (int n = 0; n < num; n++)
            {
                action(n);
            }
        }
        
	}
}
