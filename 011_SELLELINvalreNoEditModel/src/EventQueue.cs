/*
 * A blocking FIFO queue for handing items between threads. Enqueue adds an item under a lock on
 * the queue's SyncRoot and then sets an auto-reset event. Peek and Dequeue loop: they check for an
 * item under the same lock and otherwise block in Wait on that event, plus an optional terminate
 * event and an optional timeout event. A signaled terminate event ends the wait with
 * ThreadInterruptedException, and the Dequeue overload that takes an event also throws on the
 * timeout event.
 */
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN.valreNo.EditModel
{
	public class EventQueue<T>
	{
		private Queue<T> queue;
		/// <summary>
		/// Slot 0 is the queue's own item-added event, slot 1 (when present) the terminate event
		/// and slot 2 the timeout event. Wait relies on this order through the index that WaitAny
		/// returns.
		/// </summary>
		private WaitHandle[] events;

		// Constructor...
		public EventQueue()
		{
			queue = new Queue<T>();
			events = new WaitHandle[1];
			events[0] = new AutoResetEvent(false);
		}

		public EventQueue(ManualResetEvent terminateEvent)
		{
			queue = new Queue<T>();
			events = new WaitHandle[2];
			events[0] = new AutoResetEvent(false);
			events[1] = terminateEvent;
		}

		public EventQueue(ManualResetEvent terminateEvent, AutoResetEvent timeoutEvent)
		{
			queue = new Queue<T>();
			events = new WaitHandle[3];
			events[0] = new AutoResetEvent(false);
			events[1] = terminateEvent;
			events[2] = timeoutEvent;
		}

		// Properties...
		public int Count
		{
			get
			{
				lock (((System.Collections.ICollection)queue).SyncRoot)
				{
					return queue.Count;
				}
			}
		}

		// Member functions...
		public T Peek()
		{
			while (true)
			{
				lock (((System.Collections.ICollection)queue).SyncRoot)
				{
					if (queue.Count > 0)
					{
						// Pass the signal on, since the item stays for a Dequeue waiter...
						((AutoResetEvent)events[0]).Set();
						// Return without removing it from the queue...
						return queue.Peek();
					}
				}

				Wait();
			}
		}

		public T Dequeue()
		{
			while (true)
			{
				lock (((System.Collections.ICollection)queue).SyncRoot)
				{
					if (queue.Count > 0)
					{
						// An auto-reset event releases only one waiter, so when items remain after
						// this removal the signal is set again for the next blocked reader. For
						// example, with three items queued, one Set wakes one reader, which
						// re-signals before taking its item.
						if (queue.Count > 1) ((AutoResetEvent)events[0]).Set();
						return queue.Dequeue();
					}
				}

				Wait();
			}
		}

		private void Wait()
		{
			// Wait until notified...
			int index = WaitHandle.WaitAny(events);
			// Any other index, whether the item signal or a timeout event, just returns, so the
			// caller loops and checks the queue again.
			if (index == 1)
			{
				throw new System.Threading.ThreadInterruptedException();
			}
		}

		public T Dequeue(AutoResetEvent timeoutEvent)
		{
			while (true)
			{
				lock (((System.Collections.ICollection)queue).SyncRoot)
				{
					if (queue.Count > 0)
					{
						if (queue.Count > 1) ((AutoResetEvent)events[0]).Set();
						return queue.Dequeue();
					}
				}

				Wait(timeoutEvent);
			}
		}

		private void Wait(AutoResetEvent timeoutEvent)
		{
			// Wait until notified...
			int index = WaitHandle.WaitAny(events);
			if (index == 1)
			{
				throw new System.Threading.ThreadInterruptedException("TERMINATE");
			}
			else if (index == 2)
			{
				throw new System.Threading.ThreadInterruptedException("TIMEOUT");
			}
		}

		public void Enqueue(T elem)
		{
			lock (((System.Collections.ICollection)queue).SyncRoot)
			{
				queue.Enqueue(elem);
			}

			// Notify waiting thread that something was added to the queue...
			((AutoResetEvent)events[0]).Set();
		}
	}
}
