/*
 * Drives repeated attempts to reconnect an appliance connection service to a given address and
 * port, and exposes a countdown for display. BeginReconnect subscribes to the service's Connected
 * event and starts a dispatcher timer that refreshes Elapsed and Remaining. It also launches a
 * background thread that sleeps for Delay and then calls Connect, on the dispatcher when one is
 * set. The Connected handler then completes the cycle, schedules another attempt, or gives up. In
 * lost-connection mode every retry waits the full ReconnectDuration; otherwise the retry delays
 * come from GetIntervals. State changes are made under lock(this), and EndReconnect removes the
 * subscription and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.InterfaceControls.Services
{
    public class ReconnectionControl : IReconnectionControlService, INotifyPropertyChanged, INotify
    {
        /// <summary>
        /// Time BeginReconnect was called; Elapsed is measured from here.
        /// </summary>
        private DateTime m_start;
        /// <summary>
        /// Time the current retry wait began; OnElapsed measures Remaining from here once the state
        /// has left Waiting.
        /// </summary>
        private DateTime m_last;
        private DispatcherTimer m_timer;
        /// <summary>
        /// Retry delays built from ReconnectDuration in scheduled mode; EndReconnect sets it back
        /// to null.
        /// </summary>
        private IEnumerable<TimeSpan> regressiveDelays;
        /// <summary>
        /// Cursor over regressiveDelays; it starts before the first item, so the first failed
        /// attempt takes the first element as its delay.
        /// </summary>
        private IEnumerator<TimeSpan> m_curDelay;
        /// <summary>
        /// True when every retry waits the full ReconnectDuration instead of walking the delay
        /// list.
        /// </summary>
        private Boolean m_lostConnection;

        /// <summary>
        /// Interval sizes from largest to smallest; GetIntervals walks them by index and treats an
        /// index past the end as the signal to finish with the last size.
        /// </summary>
        private static TimeSpan[] IntervalSizes = new TimeSpan[]
        {
            TimeSpan.FromHours(1),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromMinutes(15),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(1),
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(5),
        };

        public static IReconnectionControlService GetReconnectionService(IApplianceConnectionService service, Dispatcher dispatcher)
        {
            return GetReconnectionService(service, dispatcher, null);
        }

        /// <summary>
        /// Leaves ReconnectDuration at the five-minute default set by Init; the callback, if given,
        /// receives the failure notice raised when the retry delays run out.
        /// </summary>
        public static IReconnectionControlService GetReconnectionService(IApplianceConnectionService service, Dispatcher dispatcher, EventHandler<NotifyEventArgs> callback)
        {
            ReconnectionControl rcs = new ReconnectionControl(service);
            rcs.Dispatcher = dispatcher;
            if (callback != null)
            {
                rcs.Notify += callback;
            }
            return rcs;
        }

        public static IReconnectionControlService GetReconnectionService(IApplianceConnectionService service, TimeSpan reconnectDuration, Dispatcher dispatcher)
        {
            return GetReconnectionService(service, reconnectDuration, dispatcher, null);
        }

        /// <summary>
        /// Same as the callback overload but overrides ReconnectDuration, which is both the
        /// lost-connection wait and the total the scheduled delays add up to.
        /// </summary>
        public static IReconnectionControlService GetReconnectionService(IApplianceConnectionService service, TimeSpan reconnectDuration, Dispatcher dispatcher, EventHandler<NotifyEventArgs> callback)
        {
            ReconnectionControl rcs = new ReconnectionControl(service);
            rcs.ReconnectDuration = reconnectDuration;
            rcs.Dispatcher = dispatcher;
            if (callback != null)
            {
                rcs.Notify += callback;
            }
            return rcs;
        }

        public ReconnectionControl()
        {
            Init();
        }

        public ReconnectionControl(IApplianceConnectionService connectionServ)
        {
            Init();
            ApplianceService = connectionServ;
        }

        /// <summary>
        /// Shared by both constructors. The empty handlers let the class raise these events without
        /// null checks; Notify gets none, so it is raised with the null-conditional operator.
        /// </summary>
        private void Init()
        {
            ReconnectDuration = TimeSpan.FromMinutes(5);
            Interval = TimeSpan.FromSeconds(1);
            IntervalElapsed += (sender, args) => { };
            BeginConnect += (sender, args) => { };
            EndConnect += (sender, args) => { };
            ReconnectCompleted += (sender, args) => { };
            ReconnectAborted += (sender, args) => { };
            State = ReconnectionState.Ready;
        }

        public event EventHandler<NotifyEventArgs> Notify;
        public event EventHandler IntervalElapsed;
        public event EventHandler BeginConnect;
        public event EventHandler EndConnect;
        public event EventHandler ReconnectCompleted;
        public event EventHandler ReconnectAborted;

        private TimeSpan m_interval;
        /// <summary>
        /// Tick period of the countdown timer; a change is applied at once to a timer that already
        /// exists.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return m_interval;
            }
            set
            {
                if (m_timer != null)
                {
                    m_timer.Interval = value;
                }
                m_interval = value;
            }
        }
        public TimeSpan ReconnectDuration { get; set; }

        /// <summary>
        /// Wait before the current attempt, boxed and handed to the worker thread when it starts.
        /// </summary>
        public TimeSpan Delay { get; private set; }
        public TimeSpan Elapsed { get; private set; }
        public TimeSpan Remaining { get; private set; }

        public Dispatcher Dispatcher { get; set; }

        public String Address { get; private set; }
        public int Port { get; private set; }
        public IApplianceConnectionService ApplianceService { get; set; }

        private ReconnectionState m_state;
        /// <summary>
        /// The setter raises Connecting as well as State whenever the value enters or leaves
        /// Connecting, since the Connecting property is derived from it; that test reads the old
        /// value before the field is overwritten.
        /// </summary>
        public ReconnectionState State
        {
            get
            {
                return m_state;
            }
            private set
            {
                if (State != value)
                {
                    Boolean connectingChanged = (m_state == ReconnectionState.Connecting) ||
                        (value == ReconnectionState.Connecting);

                    m_state = value;
                    if (connectingChanged)
                    {
                        OnPropertyChanged("Connecting");
                    }
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Tests the InProgress flag bits of State, so any state that carries those bits counts as
        /// in progress.
        /// </summary>
        public Boolean ReconnectInProcess
        {
            get
            {
                return (State & ReconnectionState.InProgress) == ReconnectionState.InProgress;
            }
        }

        public Boolean ReconnectAbortedNotNull()
        {
            return (ReconnectAborted != null);
        }

        public Boolean ReconnectCompletedNotNull()
        {
            return (ReconnectCompleted != null);
        }

        public Boolean Waiting
        {
            get
            {
                return State == ReconnectionState.Waiting;
            }
        }

        public Boolean Connecting
        {
            get
            {
                return State == ReconnectionState.Connecting;
            }
        }

        public Boolean WaitingToConnect
        {
            get
            {
                return State == ReconnectionState.WaitingToConnect;
            }
        }


        public Boolean Aborting
        {
            get
            {
                return State == ReconnectionState.Aborting;
            }
        }

        /// <summary>
        /// Starts a reconnect cycle and throws if one is running. With lostConnection the first
        /// attempt waits ReconnectDuration; otherwise it waits the given wait, and later failures
        /// take their delays from GetIntervals(ReconnectDuration).
        /// </summary>
        public void BeginReconnect(String addr, Int32 port,
                                   TimeSpan wait, Boolean lostConnection)
        {
            if (ReconnectInProcess)
            {
                throw new InvalidOperationException("Reconnect is in progress!");
            }

            // Paired with the removal in EndReconnect, which detaches this handler when the cycle
            // ends.
            ApplianceService.Connected += ApplianceService_Connected;

            m_lostConnection = lostConnection;
            if (m_lostConnection)
            {
                State = ReconnectionState.WaitingToConnect;
                Delay = ReconnectDuration;
                m_last = DateTime.Now;
            }
            else
            {
                State = ReconnectionState.Waiting;
                regressiveDelays = GetIntervals(ReconnectDuration);
                m_curDelay = regressiveDelays.GetEnumerator();
                Delay = wait;
            }

            Elapsed = TimeSpan.Zero;
            Remaining = Delay;

            Address = addr;
            Port = port;

            // The timer exists only when a dispatcher is set and not shut down; without one,
            // Elapsed and Remaining keep their starting values.
            if ((Dispatcher != null) && !Dispatcher.HasShutdownFinished)
            {
                m_timer = new DispatcherTimer(Interval, DispatcherPriority.Normal, OnElapsed, Dispatcher);
            }
            m_start = DateTime.Now;
            TryReconnect();
            if (m_timer != null)
            {
                m_timer.Start();
            }
        }

        private Thread _loadApps = null;
        /// <summary>
        /// Starts at most one worker at a time: if the previous thread is still alive no new one is
        /// created. The Delay value at start time is what the thread sleeps for.
        /// </summary>
        private void TryReconnect()
        {
            if ((_loadApps == null) || (!_loadApps.IsAlive))
            {
                _loadApps = new Thread(DoReconnect)
                {
                    IsBackground = true,
                    Name = "Reconnect to " + Address
                };
                _loadApps.Start(Delay);
            }
        }

        /// <summary>
        /// Sleeps for the given delay and then attempts the connection.
        /// </summary>
        /// <param name="param">The duration to wait.</param>
        private void DoReconnect(Object param)
        {
            Thread.Sleep((TimeSpan)param);
            // After the sleep the state decides. Aborting ends the cycle at Ready. A state without
            // the InProgress bits, or one already Connecting or Completed, means nothing to do.
            // Any other state moves on to Connecting.
            lock (this)
            {
                if (Aborting)
                {
                    State = ReconnectionState.Ready;
                    return;
                }
                if ((State & ReconnectionState.InProgress) != ReconnectionState.InProgress)
                {
                    return;
                }
                if ((State == ReconnectionState.Connecting) ||
                    (State == ReconnectionState.Completed))
                {
                    return;
                }
                State = ReconnectionState.Connecting;
                // BeginConnect and Connect run on the dispatcher thread when one is alive,
                // otherwise directly on this worker.
                if ((Dispatcher != null) && !Dispatcher.HasShutdownFinished)
                {
                    // Invoke blocks while the lock is held, so the UI thread must not be waiting
                    // on this lock. (Priority first: the form Mono's WindowsBase also has.)
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        BeginConnect(this, EventArgs.Empty);
                        ApplianceService.Connect(Address, Port, Dispatcher);
                    }));
                    
                }
                else
                {
                    BeginConnect(this, EventArgs.Empty);
                    ApplianceService.Connect(Address, Port, Dispatcher);
                }
            }
        }

        /// <summary>
        /// Handles each Connected report while subscribed. Example in scheduled mode with the
        /// default five minutes: successive failures wait 5 s, 5 s, 10 s, 10 s, 30 s and then four
        /// times 1 min. Once MoveNext returns false the Notify failure is raised and the cycle is
        /// aborted.
        /// </summary>
        private void ApplianceService_Connected(Object sender, ConnectedEventArgs e)
        {
            Boolean abortEvent = false;
            lock (this)
            {
                // A connect that finishes after EndReconnect asked to abort lands here. The state
                // is reset to Ready before EndReconnect runs, which releases the subscription and
                // timer unless the state still carries the InProgress bits.
                if (State == ReconnectionState.Aborting)
                {
                    State = ReconnectionState.Ready;
                    ReconnectCompleted(this, EventArgs.Empty);
                    EndReconnect();
                }
                else if (State == ReconnectionState.Connecting)
                {
                    // Appliance reports success as CONNECT_SUCCESS, ApplianceImage as Success.
                    if (e.Result == ConnectionResults.CONNECT_SUCCESS || e.Result == ConnectionResults.Success)
                    {
                        State = ReconnectionState.Completed;
						ReconnectCompleted(this, EventArgs.Empty);
                        EndReconnect();
                    }
                    else if (m_lostConnection)
                    {
                        // Lost-connection mode retries with the same Delay until success or
                        // EndReconnect, restarting the countdown from now.
                        State = ReconnectionState.WaitingToConnect;
                        m_last = DateTime.Now;
                        Remaining = Delay;
                        TryReconnect();
                    }
                    else if (m_curDelay.MoveNext())
                    {
                        // Scheduled mode: the next delay from the list becomes both the wait for
                        // the new worker and the countdown.
                        State = ReconnectionState.WaitingToConnect;
                        m_last = DateTime.Now;
                        Delay = m_curDelay.Current;
                        Remaining = Delay;
                        TryReconnect();
                    }
                    else
                    {
                        // The delay list is exhausted, so the failure is reported and the state
                        // set to Ready; abortEvent defers ReconnectAborted and the cleanup until
                        // the lock is released.
                        Notify?.Invoke(this, new NotifyEventArgs(false, "Reconnect Failed",
                                                                string.Format("Failed to reconnect after {0} minutes. Your appliance may be having trouble restarting. You may need to contact Brightwater Systems for support.", ReconnectDuration.TotalMinutes)));
                        State = ReconnectionState.Ready;
                        abortEvent = true;
                    }
                }
                // Raised for every report, whatever the outcome, while still holding the lock.
                EndConnect(this, EventArgs.Empty);
            }

            if (abortEvent)
            {
                ReconnectAborted(this, EventArgs.Empty);
                EndReconnect();
            }
        }

        /// <summary>
        /// Timer tick on the dispatcher thread. In Waiting, Remaining counts down from
        /// BeginReconnect; after a failed attempt it counts from m_last. Example: Delay 10 s with 4
        /// s since m_last gives 6 s, and a negative result is clamped to zero.
        /// </summary>
        private void OnElapsed(Object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            Elapsed = now - m_start;
            if (Waiting)
            {
                Remaining = Delay - Elapsed;
            }
            else if (m_lostConnection || (regressiveDelays != null))
            {
                TimeSpan sinceLast = now - m_last;
                Remaining = Delay - sinceLast;
            }
            if (Remaining < TimeSpan.Zero)
            {
                Remaining = TimeSpan.Zero;
            }

            IntervalElapsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops a cycle. When in progress it raises ReconnectAborted and moves to Aborting. If an
        /// attempt is connecting it returns early, leaving the subscription and timer for the
        /// pending Connected report to finish the abort. Otherwise a sleeping worker will later
        /// find Aborting, and the cleanup below runs now.
        /// </summary>
        public void EndReconnect()
        {
            lock (this)
            {
                if ((State & ReconnectionState.InProgress) == ReconnectionState.InProgress)
                {
                    ReconnectAborted(this, EventArgs.Empty);

                    Boolean wasConnecting = (State == ReconnectionState.Connecting);
                    State = ReconnectionState.Aborting;
                    if (wasConnecting)
                    {
                        return;
                    }
                }
            }
            // Clearing the delay list and cursor means the next BeginReconnect builds them afresh.
            Remaining = TimeSpan.Zero;
            regressiveDelays = null;
            m_curDelay = null;
            ApplianceService.Connected -= ApplianceService_Connected;

            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer = null;
            }
        }

		/// <summary>
		/// Gets an enumerator of decreasing time intervals for waiting until a total wait duration
		/// has elapsed.
		/// </summary>
		/// <param name="N">The target interval.</param>
		/// <returns>An enumeration of time intervals approximating the target interval.</returns>
		public static IEnumerable<TimeSpan> GetIntervals(TimeSpan N)
        {
            // The sequence comes out shortest first, because each level puts the deeper results in
            // front of its own list. For five minutes it is 5 s, 5 s, 10 s, 10 s, 30 s and four
            // times 1 min, totalling 300 s.
            return GetIntervals(N, 0);
        }

        /// <summary>
        /// Recursive step for IntervalSizes[intervalSize]. It keeps one less than the number of
        /// whole intervals that fit, so when N is at least one interval the remainder passed on is
        /// at least one interval and under two, and the smaller sizes fill it.
        /// </summary>
        private static IEnumerable<TimeSpan> GetIntervals(TimeSpan N, Int32 intervalSize)
        {
            // Past the smallest size, the remainder is covered with one or two waits of that size:
            // two when more than half a size is left after the first. Example: 5 s leaves 0, so
            // one is returned; 8 s leaves 3 s, over 2.5 s, so two are returned.
            if (intervalSize >= IntervalSizes.Length)
            {
                TimeSpan size = IntervalSizes[intervalSize - 1];
                TimeSpan rem = N - size;
                long half = size.Ticks / 2;
                if (rem.Ticks > half)
                {
                    return Enumerable.Repeat(size, 2);
                }
                else
                {
                    return Enumerable.Repeat(size, 1);
                }
            }
            List<TimeSpan> lst = new List<TimeSpan>();
            TimeSpan ivalsize = IntervalSizes[intervalSize];
            TimeSpan cumSize = TimeSpan.Zero;
            // Integer tick division; for N below one interval this gives 0, the decrement makes it
            // -1, nothing is kept, and all of N passes down.
            Int32 count = Convert.ToInt32(N.Ticks / ivalsize.Ticks);
            count--;
            for (int i = 0; i < count; ++i)
            {
                lst.Add(ivalsize);
                cumSize += ivalsize;
            }

            return GetIntervals(N - cumSize, intervalSize + 1).Concat(lst);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only State and Connecting are announced through this; Remaining, Elapsed and the other
        /// properties are not.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
