using System;

namespace SELLELIN.Tools.Utilities
{
    ///<summary>
    /// Extension methods for disposing objects.
    ///</summary>
    public static class IDisposableUtility
    {
        /// <summary>
        /// Disposes an object if the object implements IDisposable and is not null
        /// </summary>
        /// <param name="obj">This object.</param>
        public static void DisposeIfNecessary(this object obj)
        {
            // A null or non-disposable object is silently ignored.
            var disposable = obj as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
