using System;

namespace MvvmPearls.WeakEvents
{
    /// <summary>
    /// Provides With Event pattern for weak event registration.
    /// This class is intended to be used when using the WeakEvents style thunks for anticipated handlers.
	/// There are generic and non-generic versions, depending on if the consumer's event hanlder is generic or non-generic, and how the generic version is signed up (used .NET 2.0 or 3.5).
    /// </summary>
    public static class WeakEventHandler
    {
        public static void Register<TSrc>(TSrc senderObject,
                                         Action<TSrc, EventHandler> registerEvent,
                                         Action<TSrc, EventHandler> deregisterEvent,
                                         object listenerObj,
                                         EventHandler forwarderAction) where TSrc : class
        {
            WeakListenerManager.AddHandler(senderObject, registerEvent, deregisterEvent, listenerObj, forwarderAction, GetHandler);
        }

        /// <summary>
        /// Builds the handler the source actually holds; it forwards to the weakly held handler
        /// while that is alive.
        /// </summary>
        static EventHandler GetHandler(int id, WeakReference handler)
        {
            return (s, args) =>
                {
                    // Once the forwarder has been collected, the first event raised afterwards
                    // removes every subscription under this id.
                    if (handler.IsAlive)
                        ((EventHandler)handler.Target)(s, args);
                    else
                        WeakListenerManager.Deregister(id);
                };
        }
    }
}
