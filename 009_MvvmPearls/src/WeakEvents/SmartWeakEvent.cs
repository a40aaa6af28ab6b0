using System;
using System.Collections.Generic;
using System.Reflection;

namespace MvvmPearls.WeakEvents
{
	/// <summary>
	/// An event whose handlers are held weakly: a handler whose target has been collected is not
	/// called and is dropped on the next Add, Remove or Raise. Handlers of static methods are held
	/// as they are.
	/// </summary>
	public class SmartWeakEvent<T> where T : class
	{
		private struct EventEntry
		{
			public readonly MethodInfo TargetMethod;
			public readonly WeakReference TargetReference;

			public EventEntry(MethodInfo targetMethod, WeakReference targetReference)
			{
				this.TargetMethod = targetMethod;
				this.TargetReference = targetReference;
			}
		}

		private readonly List<EventEntry> eventEntries = new List<EventEntry>();

		public void Add(T eh)
		{
			if (eh == null)
				return;

			foreach (Delegate d in ((Delegate)(object)eh).GetInvocationList())
			{
				lock (eventEntries)
				{
					RemoveDeadEntries();
					// A static method has no target: a null reference stands for it.
					eventEntries.Add(new EventEntry(d.Method, d.Target == null ? null : new WeakReference(d.Target)));
				}
			}
		}

		public void Remove(T eh)
		{
			if (eh == null)
				return;

			foreach (Delegate d in ((Delegate)(object)eh).GetInvocationList())
			{
				lock (eventEntries)
				{
					RemoveDeadEntries();
					for (int i = eventEntries.Count - 1; i >= 0; i--)
					{
						EventEntry entry = eventEntries[i];
						object target = entry.TargetReference == null ? null : entry.TargetReference.Target;
						if (entry.TargetMethod == d.Method && object.ReferenceEquals(target, d.Target))
						{
							eventEntries.RemoveAt(i);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls every live handler with the given arguments (for an EventHandler: sender, e).
		/// </summary>
		public void Raise(params object[] args)
		{
			List<Tuple<MethodInfo, object>> calls = new List<Tuple<MethodInfo, object>>();
			lock (eventEntries)
			{
				RemoveDeadEntries();
				foreach (EventEntry entry in eventEntries)
				{
					calls.Add(Tuple.Create(entry.TargetMethod, entry.TargetReference == null ? null : entry.TargetReference.Target));
				}
			}

			foreach (var call in calls)
			{
				if (call.Item2 != null || call.Item1.IsStatic)
				{
					call.Item1.Invoke(call.Item2, args);
				}
			}
		}

		private void RemoveDeadEntries()
		{
			eventEntries.RemoveAll(entry => entry.TargetReference != null && !entry.TargetReference.IsAlive);
		}
	}
}
