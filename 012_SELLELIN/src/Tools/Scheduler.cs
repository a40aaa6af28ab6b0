/*
 * Background timer that raises ScheduledEvent for each registered object at that object's own
 * interval, one at a time on a single worker thread. Schedule, Unschedule and Reset edit a
 * dictionary of per-object intervals and last-fired times, and interrupt the worker so it
 * recomputes which entry is due next. Start resets every entry's clock and launches the thread.
 * The thread exits by itself once no schedules remain, and Stop aborts it while keeping the
 * schedules so Start can resume them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN.Tools
{
    public class Scheduler
    {
        public delegate void PerformScheduledEvent(object obj);
        /// <summary>
        /// Raised on the worker thread, not the caller's, with the scheduled object as argument.
        /// </summary>
        public event PerformScheduledEvent ScheduledEvent;

        /// <summary>
        /// Per-object schedule: the object, its interval and when it last fired; the next due time
        /// is last plus schedule.
        /// </summary>
        class ScheduleData
        {
            public ScheduleData() {}
            public ScheduleData(object o, TimeSpan s)
            {
                obj = o;
                schedule = s;
            }
            public ScheduleData(object o, TimeSpan s, DateTime t)
            {
                obj = o;
                schedule = s;
                last = t;
            }

            public object obj;
            public TimeSpan schedule;
            public DateTime last;
        }

        public bool Running { get; private set; } = false;

        /// <summary>
        /// Keyed by the scheduled object, so each object has at most one interval; locked when
        /// written and while the worker scans it.
        /// </summary>
        readonly Dictionary<object, ScheduleData> m_schedules = new Dictionary<object, ScheduleData>();

        public Scheduler()
        {
            // don't start the thread unless schedules are added
            Running = false;
        }

        public void Schedule(object obj, TimeSpan schedule)
        {
            if (m_schedules.TryGetValue(obj, out ScheduleData data))
            {
                // An unchanged interval returns early without waking the worker.
                if (schedule == data.schedule)
                    return;

                lock (m_schedules)
                {
                    m_schedules.Remove(obj);
                    // A changed interval keeps the previous last time, so an entry last fired at t
                    // and moved to a 5 s interval is due at t plus 5 s, or at once if that has
                    // already passed.
                    m_schedules.Add(obj, new ScheduleData(obj, schedule, data.last));
                }
            }
            else
            {
                lock (m_schedules)
                {
                    // New entries start counting from now, so the first firing is one full
                    // interval away.
                    m_schedules.Add(obj, new ScheduleData(obj, schedule, DateTime.Now));
                }
            }

            // if thread already running, kick it to re-evaluate
            if (Running)
                m_scheduleThread.Interrupt();
        }

        public void Unschedule(object obj)
        {
            bool removed;
            lock (m_schedules)
            {
                removed = m_schedules.Remove(obj);
            }

            // Only an actual removal wakes the worker; Interrupt makes its Sleep throw
            // ThreadInterruptedException, which the loop swallows before choosing the next entry
            // again.
            if (removed && Running)
                m_scheduleThread.Interrupt();
        }

        public void Reset(object obj)
        {
            if (m_schedules.TryGetValue(obj, out ScheduleData data))
            {
                // Moving last to now restarts this object's interval without affecting the others.
                data.last = DateTime.Now;
                if (Running)
                    m_scheduleThread.Interrupt();
            }
        }

        Thread m_scheduleThread;

        public void Start()
        {
            if (!Running)
            {
                // Every clock is reset so nothing fires merely because time passed while the
                // scheduler was stopped.
                Running = true;
                DateTime now = DateTime.Now;
                foreach (ScheduleData data in m_schedules.Values)
                {
                    data.last = now;
                }
                // start the thread
                m_scheduleThread = new Thread(new ThreadStart(RunSchedule));
                // A background thread does not keep the process alive when the application exits.
                m_scheduleThread.IsBackground = true;
                m_scheduleThread.Start();
            }
        }

        void RunSchedule()
        {
            // The count is read each pass without the lock; with an empty dictionary the thread
            // ends and Running becomes false, so a later Schedule does not restart it and Start is
            // needed again.
            while (m_schedules.Count > 0)
            {
                try
                {
                    ScheduleData nextData = null;
                    lock (m_schedules)
                    {
                        foreach (ScheduleData data in m_schedules.Values)
                        {
                            if (nextData == null)
                                nextData = data;
                            else
                            {
                                // Picks the earliest due time; because the comparison is strict,
                                // ties go to the entry met first in the dictionary.
                                if (data.last + data.schedule < nextData.last + nextData.schedule)
                                    nextData = data;
                            }
                        }
                    }

                    if (nextData != null)
                    {
                        // sleep until time
                        TimeSpan delay = (nextData.last + nextData.schedule) - DateTime.Now;
                        // An overdue entry gets a zero or negative delay and fires at once without
                        // sleeping.
                        if (delay > TimeSpan.Zero)
                            Thread.Sleep(delay);

                        // record time
                        nextData.last = DateTime.Now;

                        // perform event
                        if (ScheduledEvent != null)
                            ScheduledEvent(nextData.obj);
                    }
                }
                catch (ThreadAbortException)
                {
                    // ResetAbort cancels the automatic rethrow of the abort, so the loop can break
                    // and still mark Running false.
                    Thread.ResetAbort();
                    break;
                }
                catch (ThreadInterruptedException) {}
            }

            Running = false;
        }

        public void Stop()
        {
            if (Running)
            {
                // stop the thread
                m_scheduleThread.Abort();
                // Join waits for the worker to finish, so the worker has exited by the time Stop
                // returns.
                m_scheduleThread.Join();
            }
            // DO NOT clear the schedules -- the caller shouldn't have to
            // reschedule them in order to just start/stop the thread
        }

    }
}
