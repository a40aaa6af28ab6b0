using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Wrapper for <see cref="System.EventArgs"/> that takes a single parameter, 'Value', to store.
    /// </summary>
    public class EventArgs<T> : System.EventArgs, IEventArgs<T>
    {
        /// <summary>
        /// Set once in the constructor; handlers can read but not replace it.
        /// </summary>
        public T Value { get; private set; }

        public EventArgs(T arg)
        {
            Value = arg;
        }
    }
}
