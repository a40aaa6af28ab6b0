/*
 * Turns an appliance's mode and status into display text, colours and percentages for a status
 * screen. When a model is loaded, each value is computed once from the current state. Property
 * observers are then registered so that each later mode or status change recomputes the affected
 * values. Every display property raises PropertyChanged only when its value actually changes,
 * using event args cached in static fields. Commands start or stop the appliance through its Run
 * and Stop operations, and open logs through the plugin when it is a PluginLevel5.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using MvvmPearls.Metadata;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.Tools;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using Security = SELLELIN.valreNo.CommBase.Security;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using ConfigBase = SELLELIN.valreNo.CommBase.ConfigBase;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents
{
    public class StatusScreenViewModel : ViewModel<IAppliance>
    {
        /// <summary>
        /// Each display property pairs a backing field with one PropertyChangedEventArgs built from
        /// a lambda, so the same args object is reused on every raise.
        /// </summary>
        private static readonly PropertyChangedEventArgs _modeArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.ModeText);
        private string m_mode;

        private static readonly PropertyChangedEventArgs _modeColorArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.ModeTextColor);
        private Brush m_modeColor;

        private static readonly PropertyChangedEventArgs _runningArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.IsRunning);
        private bool m_running;

        private static readonly PropertyChangedEventArgs _uptimeArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.UptimeText);
        private string m_uptime;

        private static readonly PropertyChangedEventArgs _hourArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.HourText);
        private string m_hour;

        private static readonly PropertyChangedEventArgs _minuteArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.MinuteText);
        private string m_minute;

        private static readonly PropertyChangedEventArgs _dateArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.DateText);
        private string m_date;

        private static readonly PropertyChangedEventArgs _usedMemoryArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.UsedMemory);
        private string m_usedMemory;

        private static readonly PropertyChangedEventArgs _availableMemoryArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.AvailableMemory);
        private string m_availableMemory;

        private static readonly PropertyChangedEventArgs _memoryPercentageArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.MemoryPercentage);
        private int m_memoryPercentage;

        private static readonly PropertyChangedEventArgs _usedFlashArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.UsedFlash);
        private string m_usedFlash;

        private static readonly PropertyChangedEventArgs _availableFlashArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.AvailableFlash);
        private string m_availableFlash;

        private static readonly PropertyChangedEventArgs _flashPercentageArgs = ObservableHelper.CreateArgs<StatusScreenViewModel>(x => x.FlashPercentage);
        private int m_flashPercentage;

        /// <summary>
        /// All three fields stay null until OnLoadModel runs with a non-null model, so
        /// ModeOperation returns null before then or when there is no model.
        /// </summary>
        private AggregateOperation m_modeOp;
        private PropertyObserver<IAppliance> m_obs;
        private PropertyObserver<ApplianceStatus> m_statusObs;

        /// <summary>
        /// Set once when the model loads, from the RUN permission. It is false when there is no
        /// model and is not rechecked afterwards.
        /// </summary>
        public bool CanStartStopAppliance { get; private set; }

        protected override void OnLoadModel()
        {
            if (Model != null)
            {
                // Each handler is called directly before its observer is registered, so the screen
                // shows the current values without depending on a change notification.
                OnModeChanged(this.Model);
                m_obs = new PropertyObserver<IAppliance>(this.Model);
                m_obs.RegisterHandler(app => app.Mode, OnModeChanged);

                OnUptimeChanged(this.Model.Status);
                OnCurrentTimeChanged(this.Model.Status);
                UpdateMemory(this.Model.Status);
                UpdateDiskSpace(this.Model.Status);
                // This observer is attached to the Status object read here; its six handlers feed
                // four update methods.
                m_statusObs = new PropertyObserver<ApplianceStatus>(this.Model.Status);
                m_statusObs.RegisterHandler(status => status.Uptime, OnUptimeChanged);
                m_statusObs.RegisterHandler(status => status.CurrentTime, OnCurrentTimeChanged);
                m_statusObs.RegisterHandler(status => status.FreeMemory, OnFreeMemoryChanged);
                m_statusObs.RegisterHandler(status => status.AvailableMemory, OnAvailableMemoryChanged);
                m_statusObs.RegisterHandler(status => status.FreeDiskSpace, OnFreeDiskSpaceChanged);
                m_statusObs.RegisterHandler(status => status.AvailableDiskSpace, OnAvailableDiskSpaceChanged);

                // Run and Stop are grouped into one aggregate operation, exposed as ModeOperation,
                // so the view can follow whichever of the two is in progress.
                m_modeOp = new AggregateOperation();
                m_modeOp.AddOperation(1, Model.Run);
                m_modeOp.AddOperation(2, Model.Stop);

                CanStartStopAppliance = Model.Security.Allowed(Security.Permission.RUN);
            }
            else
            {
                CanStartStopAppliance = false;
            }
        }

        private void OnModeChanged(IAppliance app)
        {
            ModeText = app.Mode.ToString();
            // Only Running counts as running; every other mode shows red and makes the toggle issue
            // Run.
            IsRunning = (app.Mode == ConfigBase.Mode.Running);
            ModeTextColor = IsRunning ? Brushes.Green : Brushes.Red;
        }

        private void OnUptimeChanged(ApplianceStatus status)
        {
            // Dots and colons must be escaped in custom TimeSpan formats, otherwise ToString
            // throws FormatException. One day, 2 hours, 3 minutes and 4 seconds gives
            // "01.02:03:04", and "dd" widens to 123 for 123 days.
            const string uptimeFormat = @"dd\.hh\:mm\:ss";
            UptimeText = status.Uptime.ToString(uptimeFormat);
        }

        private void OnCurrentTimeChanged(ApplianceStatus status)
        {
            // HH is the 24-hour clock. M and d in the date are not zero-padded, so month 3 and day
            // 5 appear as "-3-5".
            HourText = status.CurrentTime.ToString("HH");
            MinuteText = status.CurrentTime.ToString("mm");
            DateText = status.CurrentTime.ToString("yyyy-M-d");
        }

        /// <summary>
        /// The free and available memory handlers both rerun the whole calculation, because used
        /// memory and the percentage depend on both values.
        /// </summary>
        private void OnFreeMemoryChanged(ApplianceStatus status)
        {
            UpdateMemory(status);
        }

        private void OnAvailableMemoryChanged(ApplianceStatus status)
        {   
            UpdateMemory(status);
        }

        private void UpdateMemory(ApplianceStatus status)
        {
            // The values are treated as kilobytes, and integer division drops the remainder.
            // Available 1048576 and free 262144 give "1024MB" available, 786432 KB used shown as
            // "768MB", and 75 percent.
            AvailableMemory = string.Format("{0}MB", status.AvailableMemory / 1024);
            Int32 usedKB = status.AvailableMemory - status.FreeMemory;
            UsedMemory = string.Format("{0}MB", usedKB / 1024);
            // Casting to double avoids integer division, which would turn any fraction below one
            // into 0 before the multiplication by 100.
            MemoryPercentage = (int)Math.Round((double)usedKB / (double)status.AvailableMemory * 100);
        }

        private void OnFreeDiskSpaceChanged(ApplianceStatus status)
        {
            UpdateDiskSpace(status);
        }

        private void OnAvailableDiskSpaceChanged(ApplianceStatus status)
        {
            UpdateDiskSpace(status);
        }

        private void UpdateDiskSpace(ApplianceStatus status)
        {
            // Converting to double keeps the fractions. Available 30720 and free 10240 give
            // "30.0GB" available, "20.0GB" used, and 66.67 rounded to 67 percent.
            Double avail = status.AvailableDiskSpace;
            Double free = status.FreeDiskSpace;
            AvailableFlash = string.Format("{0:0.0}GB", avail / 1024);
            Double used = avail - free;
            UsedFlash = string.Format("{0:0.0}GB", used / 1024);
            FlashPercentage = (int)Math.Round((used / avail * 100));
        }

        /// <summary>
        /// String setters compare by value, so an identical string raises no notification.
        /// </summary>
        public String ModeText
        {
            get { return m_mode; }
            set
            {
                if (m_mode != value)
                {
                    m_mode = value;
                    RaisePropertyChanged(_modeArgs);
                }
            }
        }

        public Brush ModeTextColor
        {
            get { return m_modeColor; }
            set
            {
                // Brush has no overloaded equality operator, so this is a reference comparison: a
                // different Brush instance raises the event even when it has the same colour.
                if (m_modeColor != value)
                {
                    m_modeColor = value;
                    RaisePropertyChanged(_modeColorArgs);
                }
            }
        }

        public bool IsRunning
        {
            get { return m_running; }
            set
            {
                if (m_running != value)
                {
                    m_running = value;
                    RaisePropertyChanged(_runningArgs);
                }
            }
        }

        public String UptimeText
        {
            get { return m_uptime; }
            set
            {
                if (m_uptime != value)
                {
                    m_uptime = value;
                    RaisePropertyChanged(_uptimeArgs);
                }
            }
        }

        public String HourText
        {
            get { return m_hour; }
            set
            {
                if (m_hour != value)
                {
                    m_hour = value;
                    RaisePropertyChanged(_hourArgs);
                }
            }
        }

        public String MinuteText
        {
            get { return m_minute; }
            set
            {
                if (m_minute != value)
                {
                    m_minute = value;
                    RaisePropertyChanged(_minuteArgs);
                }
            }
        }

        public String DateText
        {
            get { return m_date; }
            set
            {
                if (m_date != value)
                {
                    m_date = value;
                    RaisePropertyChanged(_dateArgs);
                }
            }
        }

        public String UsedMemory
        {
            get { return m_usedMemory; }
            set
            {
                if (m_usedMemory != value)
                {
                    m_usedMemory = value;
                    RaisePropertyChanged(_usedMemoryArgs);
                }
            }
        }

        public String AvailableMemory
        {
            get { return m_availableMemory; }
            set
            {
                if (m_availableMemory != value)
                {
                    m_availableMemory = value;
                    RaisePropertyChanged(_availableMemoryArgs);
                }
            }
        }

        public Int32 MemoryPercentage
        {
            get { return m_memoryPercentage; }
            set
            {
                if (m_memoryPercentage != value)
                {
                    m_memoryPercentage = value;
                    RaisePropertyChanged(_memoryPercentageArgs);
                }
            }
        }

        public String UsedFlash
        {
            get { return m_usedFlash; }
            set
            {
                if (m_usedFlash != value)
                {
                    m_usedFlash = value;
                    RaisePropertyChanged(_usedFlashArgs);
                }
            }
        }

        public String AvailableFlash
        {
            get { return m_availableFlash; }
            set
            {
                if (m_availableFlash != value)
                {
                    m_availableFlash = value;
                    RaisePropertyChanged(_availableFlashArgs);
                }
            }
        }

        public Int32 FlashPercentage
        {
            get { return m_flashPercentage; }
            set
            {
                if (m_flashPercentage != value)
                {
                    m_flashPercentage = value;
                    RaisePropertyChanged(_flashPercentageArgs);
                }
            }
        }

        /// <summary>
        /// This is the aggregate of Run and Stop built in OnLoadModel, or null when no model was
        /// loaded.
        /// </summary>
        public IOperation ModeOperation
        {
            get { return m_modeOp; }
        }

        /// <summary>
        /// The action follows IsRunning, which is true only in the Running mode. Any other mode
        /// issues Run. This command dereferences Model without a null check.
        /// </summary>
        [Command]
        public void ToggleApplianceState()
        {
            if (this.IsRunning)
            {
                this.Model.Stop.Start();
            }
            else
            {
                this.Model.Run.Start();
            }
        }

        [Command]
        public void OpenSystemLog()
        {
            // The cast yields null for any plugin that is not a PluginLevel5, and the command then
            // does nothing.
            PluginLevel5 plugin = (Model.Plugin as PluginLevel5);
            if (plugin != null)
            {
                plugin.OnOpenSystemLog();
            }
        }

        [Command]
        public void OpenAuditLog()
        {
            PluginLevel5 plugin = (Model.Plugin as PluginLevel5);
            if (plugin != null)
            {
                plugin.OnOpenAuditLog();
            }
        }

        /// <summary>
        /// Opens the system log and, independently, sends an AdminClearEventCommand whenever a Comm
        /// is present, even if the plugin is not a PluginLevel5.
        /// </summary>
        [Command]
        public void OpenNeedsAttention()
        {
            PluginLevel5 plugin = (Model.Plugin as PluginLevel5);
            if (plugin != null)
            {
                plugin.OnOpenSystemLog();
            }
            // Without a Comm nothing is sent, and only the log opening above takes effect.
            if (Model.Comm != null)
            {
                Model.Comm.Execute(new SELLELIN.AppliancePluginLibrary.AdminComponents.Commands.AdminClearEventCommand(true, null));
            }
        }
    }
}
