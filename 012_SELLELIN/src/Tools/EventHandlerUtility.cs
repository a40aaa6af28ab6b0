/*
 * Extension methods that call an Action or event-handler delegate only when it is not null, so
 * callers can write handler.Raise(...) instead of checking first. Overloads cover Action with zero
 * to four arguments, plus EventHandler and EventHandler<T>; each forwards its arguments unchanged
 * and does nothing for a null delegate.
 */
using System;
using System.Windows;


namespace SELLELIN.Tools
{
    public static class EventHandlerUtility
    {
        /// <summary>
        /// The delegate arrives as a parameter, so the null test and the call use the same
        /// reference even if the caller's field is set to null in between.
        /// </summary>
        public static void Raise(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }
        public static void Raise<T1>(this Action<T1> action, T1 param1)
        {
            if (action != null)
            {
                action(param1);
            }
        }
        public static void Raise<T1, T2>(this Action<T1, T2> action, T1 param1, T2 param2)
        {
            if (action != null)
            {
                action(param1, param2);
            }
        }
        public static void Raise<T1, T2, T3>(this Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
        {
            if (action != null)
            {
                action(param1, param2, param3);
            }
        }
        public static void Raise<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            if (action != null)
            {
                action(param1, param2, param3, param4);
            }
        }
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
        /// <summary>
        /// The EventArgs constraint matches the one EventHandler&lt;T&gt; itself places on T.
        /// </summary>
        public static void Raise<ArgType>(this EventHandler<ArgType> handler, object sender, ArgType args)
            where ArgType : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
