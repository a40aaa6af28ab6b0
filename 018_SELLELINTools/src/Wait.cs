using System;
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN.Tools
{
/// <summary>
/// One-shot timer that calls the callback once after the wait, then disposes itself.
/// </summary>
public class Wait<T>
{
	private Timer m_timer;
	private Action<T> m_callback;
	private SynchronizationContext m_context;

	// Keeps pending instances, and so their timers, reachable until they fire.
	private static readonly HashSet<Wait<T>> s_pending = new HashSet<Wait<T>>();

	// static interface to instance constructor
	public static void For<Type>(TimeSpan time, Type state, Action<Type> callback, SynchronizationContext context = null)
	{
		// The instance is not kept in a variable here; it is held in a static set while
		// the timer is pending.
		new Wait<Type>(time, state, callback, context);
	}

	private Wait(TimeSpan time, T state, Action<T> callback, SynchronizationContext context = null)
	{
		m_callback = callback;
		m_context = context;

		lock(s_pending)
			s_pending.Add(this);

		// A period of Timeout.Infinite makes the timer fire once only.
		m_timer = new Timer(OnTimeUp, state, Timeout.Infinite, Timeout.Infinite);
		m_timer.Change(MathUtility.RoundToInt(time.TotalMilliseconds), Timeout.Infinite);
	}

	private void OnTimeUp(object value)
	{
		m_timer.Change(Timeout.Infinite, Timeout.Infinite);
		m_timer.Dispose();

		lock(s_pending)
			s_pending.Remove(this);

		// With a context, the callback runs through Post; otherwise it runs on the timer thread.
		if(m_context != null)
			m_context.Post((state) => m_callback((T)state), value);
		else
			m_callback((T)value);
	}
}
}
