/*
 * Runs a background thread that repeatedly fires ScheduledEvent for the registered object whose
 * next due time, last plus its interval, is earliest. The thread sleeps until that time, stamps
 * last with the current time, raises the event, and then searches again. Schedule, Unschedule and
 * Reset interrupt the sleeping thread so it recomputes the earliest due time under the changed
 * settings. The thread exits when no schedules remain or Running turns false, and Stop aborts it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Simple thread-safe scheduler.
    /// </summary>
    public class Scheduler<ScheduledObject>
    {
        public delegate void PerformScheduledEvent(ScheduledObject obj);
        public event PerformScheduledEvent ScheduledEvent;

        /// <summary>
        /// Holds one registration: the object, its interval, and the time it last fired or was
        /// reset. Its next due time is last + schedule.
        /// </summary>
        private class ScheduleData
        {
            public ScheduledObject obj;
            public TimeSpan schedule;
            public DateTime last;

            public ScheduleData()
            {}

            public ScheduleData(ScheduledObject o, TimeSpan s)
            {
                this.obj = o;
                this.schedule = s;
            }

            public ScheduleData(ScheduledObject o, TimeSpan s, DateTime t)
            {
                this.obj = o;
                this.schedule = s;
                this.last = t;
            }
        }
        /// <summary>
        /// Keyed by the scheduled object, so each object has at most one registration. Value types
        /// are boxed and keys are compared with Equals.
        /// </summary>
        readonly private Dictionary<object, ScheduleData> m_schedules = new Dictionary<object, ScheduleData>();
        private Thread m_scheduleThread = null;

        public bool Running { get; private set; }

        public Scheduler()
        {
            this.Running = false;
        }

        /// <summary>
        /// Adds an object to be scheduled.
        /// </summary>
        /// <param name="obj">Object to schedule.</param>
        /// <param name="schedule">Time between scheduled events.</param>
        public void Schedule(ScheduledObject obj, TimeSpan schedule)
        {
            ScheduleData currentData;
            if (m_schedules.TryGetValue(obj, out currentData) == true)
            {
                // Scheduling an object again with the same interval changes nothing and does not
                // wake the thread.
                if (schedule == currentData.schedule)
                {
                    return;
                }
                else
                {
                    lock (m_schedules)
                    {
                        m_schedules.Remove(obj);
                        // A changed interval keeps the old last time, so the next due time is
                        // computed from the previous firing. For example, last 10:00:00 with a new
                        // 30 s interval is due at 10:00:30.
                        m_schedules.Add(obj, new ScheduleData(obj, schedule, currentData.last));
                    }
                }
            }
            else
            {
                lock (m_schedules)
                {
                    // A new object first becomes due one interval after now.
                    m_schedules.Add(obj, new ScheduleData(obj, schedule, DateTime.Now));
                }
            }

            if (this.Running == true)
            {
                // Interrupt makes Thread.Sleep in RunSchedule throw ThreadInterruptedException.
                // The loop catches it and picks the next event again using the new data.
                m_scheduleThread.Interrupt();
            }
        }

        /// <summary>
        /// Removes an object from the schedule.
        /// </summary>
        /// <param name="obj">Object to remove scheduling for.</param>
        public void Unschedule(ScheduledObject obj)
        {
            bool removal;
            lock (m_schedules)
            {
                removal = m_schedules.Remove(obj);
            }
            // The thread is woken only when something was actually removed.
            if (removal == true && this.Running == true)
            {
                m_scheduleThread.Interrupt();
            }
        }

        /// <summary>
        /// Resets the scheduled timing. 
        /// Scheduled events will trigger again after the scheduled time has passed since the Reset call.
        /// </summary>
        /// <param name="obj">Object to reset scheduling for.</param>
        public void Reset(ScheduledObject obj)
        {
            ScheduleData currentData;
            if (m_schedules.TryGetValue(obj, out currentData) == true)
            {
                // Changes the existing ScheduleData in place, moving the next due time to now +
                // schedule.
                currentData.last = DateTime.Now;
                if (this.Running == true)
                {
                    m_scheduleThread.Interrupt();
                }
            }
        }

        /// <summary>
        /// Starts the scheduler running on the background. Events will trigger at their corresponding times.
        /// </summary>
        public void Start()
        {
            if (this.Running == false)
            {
                this.Running = true;

                // Every registration's clock restarts at Start, so each first fires one full
                // interval after Start, however long it was registered before.
                var now = DateTime.Now;
                foreach (var sched in m_schedules.Values)
                {
                    sched.last = now;
                }
                // A background thread does not keep the process alive after the foreground threads
                // finish.
                m_scheduleThread = new Thread(new ThreadStart(this.RunSchedule));
                m_scheduleThread.IsBackground = true;
                m_scheduleThread.Start();
            }
        }

        /// <summary>
        /// Continuously waits the smallest amount of time that occurs on the schedule.
        /// </summary>
        private void RunSchedule()
        {
            // If no schedules exist when Start is called, the loop never runs and Running returns
            // to false, so Start must be called again after adding a schedule.
            while (m_schedules.Count > 0 && this.Running == true)
            {
                try
                {
                    ScheduleData scheduleToSend = null;

                    // Find the next schedule event
                    lock (m_schedules)
                    {
                        foreach (var sched in m_schedules.Values)
                        {
                            if (scheduleToSend == null)
                            {
                                scheduleToSend = sched;
                            }
                            else
                            {
                                // Picks the earliest due time. For example, A with last 10:00:00
                                // and 5 s is due 10:00:05, and B with last 10:00:02 and 2 s is due
                                // 10:00:04, so B is chosen.
                                if (sched.last + sched.schedule < scheduleToSend.last + scheduleToSend.schedule)
                                {
                                    scheduleToSend = sched;
                                }
                            }
                        }
                    }

                    // Wait until the event is due
                    if (scheduleToSend != null)
                    {
                        var ts = scheduleToSend.last + scheduleToSend.schedule - DateTime.Now;
                        // A negative or zero remaining time means the event is already overdue, so
                        // it fires without sleeping.
                        if (ts > TimeSpan.Zero)
                        {
                            Thread.Sleep(ts);
                        }

                        // last is stamped before the handler runs, so the next due time counts
                        // from the start of this firing, not its end.
                        scheduleToSend.last = DateTime.Now;

                        // Trigger the event
                        if (this.ScheduledEvent != null)
                        {
                            // The handler runs on the scheduler thread, so a slow handler delays
                            // every later event.
                            ScheduledEvent(scheduleToSend.obj);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Stop aborts the thread; this catch ends the loop.
                    break;
                }
                catch (ThreadInterruptedException)
                {
                }
            }
            // Cleared here as well, so Running also becomes false when the loop ends because no
            // schedules remain.
            this.Running = false;
        }

        /// <summary>
        /// Stops the scheduler from reporting any events.
        /// </summary>
        public void Stop()
        {
            if (this.Running == true)
            {
                this.Running = false;
                // Running is set false first, so the loop condition also ends the thread if the
                // abort lands outside the try block.
                m_scheduleThread.Abort();
            }
        }
    }
}
