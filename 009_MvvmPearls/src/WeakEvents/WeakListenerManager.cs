/*
 * Keeps a static registry of event subscriptions so a listener can be unsubscribed later, on
 * request or once it has been garbage collected. AddHandler wraps the forwarder in a weak
 * reference through a caller-supplied factory and subscribes the result on the source. It also
 * records a closure that unsubscribes it, filed under the listener's hash code. Prune runs those
 * closures for dead listeners, Deregister runs them for a given listener, and DeregisterAll runs
 * them for every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using PT = System.Tuple<System.WeakReference, int, System.Action>;

namespace MvvmPearls.WeakEvents
{
    public static class WeakListenerManager
    {
        /// <summary>
        /// Note: forwarderAction and listener are passed in separately because they may be slightly different.
        /// For example, when using CommandCompleted, the forwarderAction listener for this is the command object.
        /// While the listener will be the handler(as the one that should be deregesitered should a handler be attached).
        /// </summary>
        internal static void AddHandler<TSource, TEvent>(TSource senderObject,
                                                       Action<TSource, TEvent> registerEvent,
                                                       Action<TSource, TEvent> deregisterEvent,
                                                       object listener,
                                                       TEvent forwarderAction,
                                                       Func<int, WeakReference, TEvent> getHandler)
        {
            Guard.ArgumentNotNull(senderObject, "senderObject");
            Guard.ArgumentNotNull(listener, "listener");
            Guard.ArgumentNotNull(forwarderAction, "forwarderAction");
            Guard.ArgumentNotNull(getHandler, "getHandler");

            // The register and deregister delegates are kept by the closure built below, so they
            // must be static and capture nothing.
            VerifyDelegate(registerEvent, "registerEvent");
            VerifyDelegate(deregisterEvent, "deregisterEvent");
            //Remove dead handlers before inserting any new ones.
            Prune();
            var senderWR = new WeakReference(senderObject);

            var hashCode = listener.GetHashCode();

            // Only a weak reference to forwarderAction reaches the handler, which passes hashCode
            // back to Deregister once its target is collected.
            var eventHandler = getHandler(hashCode, new WeakReference(forwarderAction));

            registerEvent(senderObject, eventHandler);

            // The source is held weakly too; if it has already been collected, deregistering does
            // nothing.
            var deregister = new Action(() => { if(senderWR.IsAlive) deregisterEvent((TSource)senderWR.Target, eventHandler); });
            _regHandlers.AddItem(hashCode, Tuple.Create(new WeakReference(listener), hashCode, deregister));
        }

        public static void Prune()
        {
            // Iterates a snapshot because Deregister removes entries. The ContainsKey check skips
            // a key whose whole list an earlier dead entry in this pass already removed.
            var deadHandlers = _regHandlers.Items.ToArray();
            foreach (var i in deadHandlers)
            {
                if (!i.Item1.IsAlive)
                    if (_regHandlers.ContainsKey(i.Item2))
                        Deregister(i.Item2);
            }
        }

        public static void Deregister(object listener)
        {
            // An int id, as the weak forwarders pass, boxes and hashes to itself (7 hashes to 7),
            // so it finds the same key as the listener it was made from.
            var hashCode = listener.GetHashCode();
            Deregister(hashCode);
            Prune();
        }

        /// <summary>
        /// Deregister handlers for the given hash code
        /// </summary>
        static void Deregister(int hash)
        {
            IList<PT> pt;
            if (_regHandlers.TryGetValue(hash, out pt))
            {
                // Every entry filed under this hash is unsubscribed, whichever listener it belongs
                // to.
                pt.ForEach(i => i.Item3());
                _regHandlers.Remove(hash);
            }
        }

        public static void DeregisterAll()
        {
            if (_regHandlers != null)
            {
                _regHandlers.Items.ForEach(i => i.Item3());
                _regHandlers.Clear();
            }
        }

        static void VerifyDelegate(Delegate d, String parameterName)
        {
            Guard.ArgumentNotNull(d, parameterName);
            if (!d.Method.IsStatic)
                throw new ArgumentException("Delegates used for WeakEventHandler must not capture any variables (must point to static methods)", parameterName);
        }

		static ListDictionary<int, PT> _regHandlers = new ListDictionary<int, PT>();
    }
}
