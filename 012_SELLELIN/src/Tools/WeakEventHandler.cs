/*
 * Turns an instance-method EventHandler<E> into one that holds its target only weakly, so
 * subscribing it does not keep the subscriber alive. MakeWeak builds a WeakEventHandler for the
 * method's declaring type by reflection and returns its Handler. After the target is collected,
 * the next raise calls the unregister callback once with that handler.
 */
using System;

namespace SELLELIN.Tools
{
	public static class EventHandlerUtils
	{
		public static EventHandler<E> MakeWeak<E>(this EventHandler<E> eventHandler, UnregisterCallback<E> unregister) where E : EventArgs
		{
			if (eventHandler == null)
				throw new ArgumentNullException("eventHandler");
			else if (eventHandler.Method.IsStatic || eventHandler.Target == null)
				throw new ArgumentException("Only instance methods are supported.", "eventHandler");

			// make a weak event handler
			Object weh = typeof(WeakEventHandler<,>).
				MakeGenericType(new Type[] { eventHandler.Method.DeclaringType, typeof(E) }).
				GetConstructor(new Type[] { typeof(EventHandler<E>), typeof(UnregisterCallback<E>) }).
				Invoke(new Object[] { eventHandler, unregister });

			// This returned delegate, not the original, is the one to subscribe and later to
			// unsubscribe.
			return ((IWeakEventHandler<E>)weh).Handler;
		}
	}

	public class WeakEventHandler<T, E> :IWeakEventHandler<E>
		where T :class
		where E : EventArgs
	{
		/// <summary>
		/// Takes the target as an explicit first argument, so the delegate itself holds no
		/// reference to it.
		/// </summary>
		delegate void OpenEventHandler(T @this, object sender, E e);

		WeakReference				m_TargetRef;
		OpenEventHandler			m_OpenHandler;
		EventHandler<E>				m_Handler;
		UnregisterCallback<E>		m_Unregister;

		// only works with Instance functions!!!

		public void Invoke(Object sender, E e)
		{
			T target = (T)m_TargetRef.Target;

			if (target != null)
				m_OpenHandler(target, sender, e);
			else if (m_Unregister != null)
			{
				m_Unregister(m_Handler);
				// Cleared so that later raises on a dead target do nothing more.
				m_Unregister = null;
			}
		}

		public WeakEventHandler(EventHandler<E> eventHandler, UnregisterCallback<E> unregister)
		{
			m_TargetRef = new WeakReference(eventHandler.Target);
			// A null target with an instance method gives an open delegate; T must be the method's
			// declaring type, which MakeWeak supplies.
			m_OpenHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
			m_Handler = new EventHandler<E>(Invoke);
			m_Unregister = unregister;
		}

		public EventHandler<E> Handler { get { return m_Handler; } }
		/// <summary>
		/// Returns the same stored delegate each time, so += and -= through the conversion refer to
		/// one instance.
		/// </summary>
		public static implicit operator EventHandler<E>(WeakEventHandler<T, E> weh) { return weh.m_Handler; }
	}
}
