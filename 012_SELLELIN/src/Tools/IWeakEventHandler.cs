using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Called with the wrapper's handler once its target has been collected, to take it off the event.
    /// </summary>
    public delegate void UnregisterCallback<E>(EventHandler<E> eventHandler) where E : EventArgs;

    /// <summary>
    /// A weak event handler: Handler is the delegate to subscribe.
    /// </summary>
    public interface IWeakEventHandler<E> where E : EventArgs
    {
        EventHandler<E> Handler { get; }
    }
}
