using System;

namespace MvvmPearls.WeakEvents
{
    /// <summary>
    /// Provides With Event pattern for weak event registration.
    /// This class is intended to be used when using the WeakEvents style thunks for anticipated handlers with a generic argument
    /// </summary>
    public static class GenericWeakEventHandler
    {

        public static void Register<TSrc, TEventArgs>(TSrc senderObject,
                                                      Action<TSrc, EventHandler<TEventArgs>> registerEvent,
                                                      Action<TSrc, EventHandler<TEventArgs>> deregisterEvent,
                                                      object listenerObj,
                                                      EventHandler<TEventArgs> forwarderAction)
                                                     where TSrc : class
                                                     where TEventArgs : EventArgs
        {
            WeakListenerManager.AddHandler(senderObject, registerEvent, deregisterEvent, listenerObj, forwarderAction, GetHandler<TEventArgs>);
        }

        /// <summary>
        /// Generic form of the forwarding handler; it forwards while the weakly held handler is
        /// alive.
        /// </summary>
        static EventHandler<TEventArgs> GetHandler<TEventArgs>(int id, WeakReference handler) where TEventArgs : EventArgs
        {
            return (s, args) =>
                {
                    // The first event raised after the forwarder is collected deregisters every
                    // subscription under this id.
                    if (handler.IsAlive)
                        ((EventHandler<TEventArgs>)handler.Target)(s, args);
                    else
                        WeakListenerManager.Deregister(id);
                };
        }
    }
}
