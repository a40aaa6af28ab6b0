using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN
{
    /// <summary>
    /// Generic queue class that blocks when there are no elements in the queue.
    /// </summary>
    public class EventQueue<T>
    {
        /// <summary>
        /// Every access to queue is guarded by its SyncRoot.
        /// </summary>
        private Queue<T> queue;
        /// <summary>
        /// Index 0 is the auto-reset "element may be available" signal; index 1, when present, is
        /// the termination event.
        /// </summary>
        private WaitHandle[] events;

        /// <summary>
        /// Creates a new EventQueue.
        /// </summary>
        public EventQueue()
        {
            this.queue = new Queue<T>();
            this.events = new WaitHandle[1];
            events[0] = new AutoResetEvent(false);
        }

        /// <summary>
        /// Creates a new EventQueue.  Will stop blocking for events to be enqueued
        /// if the terminateEvent is set.
        /// </summary>
        /// <param name="terminateEvent">ManualResetEvent to later signal to stop blocking.</param>
        public EventQueue(ManualResetEvent terminateEvent)
        {
            this.queue = new Queue<T>();
            this.events = new WaitHandle[2];
            events[0] = new AutoResetEvent(false);
            // A ManualResetEvent stays set, so once it is signalled every current and later waiter
            // throws.
            events[1] = terminateEvent;
        }

        /// <summary>
        /// Count of the objects in the queue.
        /// </summary>
        public int Count
        {
            get
            {
                int val;
                lock (((ICollection)this.queue).SyncRoot)
                {
                    val = queue.Count;
                }
                return val;
            }
        }

        /// <summary>
        /// Peeks at the next value in the queue.  This call blocks until an element is enqueued.
        /// </summary>
        /// <returns>The next value in the queue.</returns>
        /// <exception cref="ThreadInterruptedException">Thrown if terminateEvent is set.</exception>
        public T Peek()
        {
            T val;
            while (true)
            {
                lock (((ICollection)this.queue).SyncRoot)
                {
                    // Each auto-reset Set releases one waiter, so a thread that finds an element
                    // must pass the signal on when another waiter could still succeed.
                    if (queue.Count > 0)
                    {
                        // pass the signal on, the element stays for a Dequeue waiter
                        ((AutoResetEvent)this.events[0]).Set();
                        val = queue.Peek();
                        break;
                    }
                }

                // Waiting happens outside the lock, so Enqueue can take it.
                Wait();
            }
            return val;
        }

        /// <summary>
        /// Dequeue the next value in the queue.  This call blocks until an element is enqued.
        /// </summary>
        /// <returns>The next value in the queue.</returns>
        /// <exception cref="ThreadInterruptedException">Thrown if terminateEvent is set.</exception>
        public T Dequeue()
        {
            T val;
            while (true)
            {
                lock (((ICollection)this.queue).SyncRoot)
                {
                    if (queue.Count > 0)
                    {
                        // Several Enqueue calls may collapse into one signal, so when elements
                        // remain after this one, another waiter is woken.
                        if (queue.Count > 1) ((AutoResetEvent)this.events[0]).Set();
                        val = queue.Dequeue();
                        break;
                    }
                }

                Wait();
            }

            return val;
        }

        private void Wait()
        {
            // blocks until an event it set
            if (WaitHandle.WaitAny(events) == 1)
            {
                System.Threading.ThreadInterruptedException ex = new ThreadInterruptedException();
                throw ex;
            }
        }

        /// <summary>
        /// Adds an element to the queue.
        /// </summary>
        /// <param name="elem">Element to add to the queue.</param>
        public void Enqueue(T elem)
        {
            // Set runs after the lock is released, so a woken waiter can take it without
            // contention.
            lock (((ICollection)this.queue).SyncRoot)
            {
                queue.Enqueue(elem);
            }
            ((AutoResetEvent)this.events[0]).Set();
        }
    }
}
