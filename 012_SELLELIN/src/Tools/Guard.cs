/*
 * Throws ArgumentNullException, named after the given parameter, when the value is null, and
 * otherwise returns without effect.
 */
using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
