using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.Services;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.valreNo.valreNoManager.Services;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    /// <summary>
    /// View model for a single appliance.
    /// </summary>
    public class ApplianceImageViewModel : ViewModelBase
    {
        #region private data members

        // stores the image data for the appliances.
        private IList<ApplianceImage> m_images;

        // allows us to monitor which appliance is connected.
        private IMainServices m_services;

        // reconnection service
        private IReconnectionControlService m_reconnect;

        // dispatcher for background events.
        private Dispatcher m_dispatcher;

        // the display version for this ui.
        string UIDisplayVersion;

        // the version that this UI is compatible with.
        string UICompatibilityVersion;

        /// <summary>
        /// Counter used to help judge the amount of time waiting while an application is restarting.
        /// </summary>
        private int count;

        /// <summary>
        /// Stores whether an application is rebooting.
        /// </summary>
        private bool m_isReconnecting;

        #endregion

        #region Constructors

        public ApplianceImageViewModel(ApplianceImage img, IList<ApplianceImage> images, IMainServices services, Dispatcher dispatcher)
        {
            // The behaviors are created and the image registered before the null check below, so a
            // null img reaches RegisterSyncObject before the ArgumentNullException is thrown.
            SyncBehavior syncMe = new SyncBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            SyncBehavior = syncMe;
            syncMe.RegisterSyncObject(img);

            // if the IsConnected state changes, tell the UI that the
            // visibility of UI items based on IsConnected state have changed.
            // there are a few items bound to the state.
            syncMe.RegisterSync("IsConnected", delegate(Object param)
            {
                OnPropertyChanged("ShowRefresh");
                OnPropertyChanged("ShowConnect");
                OnPropertyChanged("ShowConnectedOpacity");
                m_refreshCmd.Invalidate();
                m_connectCmd.Invalidate();
            });

            // sync the Needs Attention state
            syncMe.RegisterSync("NeedsAttention", "ShowNeedsAttention");

            // Each source property is mapped to every derived property that reads it, so a change
            // to Address or HostName refreshes all four displays.
            syncMe.RegisterSync("Address", "ShowMainConnection");
            syncMe.RegisterSync("Address", "DisplayAddress");
            syncMe.RegisterSync("Address", "DisplayVersion");
            syncMe.RegisterSync("Address", "VersionIncompatibleMessage");
            syncMe.RegisterSync("HostName", "ShowMainConnection");
            syncMe.RegisterSync("HostName", "DisplayAddress");
            syncMe.RegisterSync("HostName", "DisplayVersion");
            syncMe.RegisterSync("HostName", "VersionIncompatibleMessage");

            syncMe.RegisterSync("Mode", "ModeTextBrush");
            syncMe.RegisterSync("Mode", "ApplianceMode");

            // make sure we were given an image.
            if(img == null)
                throw new ArgumentNullException("img");

            // keep track of the image.
            Image = img;

            // register for reboot requests.
            Image.RebootRequested += new EventHandler<RebootingEventArgs>(Appliance_RebootRequested);

            // keep track of the image collection.
            m_images = images;

            // make sure we were given a services object.
            if (services == null)
                throw new ArgumentNullException("services");

            // keep track of the services object.
            m_services = services;

            // register for connection changes.
            m_services.ConnectionChanged += new EventHandler<EventArgs>(MainConnectionChanged);

            // the dispatcher we've been given.
            m_dispatcher = dispatcher;

            ///////////////////////////////////
            // reconnect service

            // register for an appliance restart.
            m_reconnect = ReconnectionControl.GetReconnectionService(Image, m_dispatcher);
            // These handlers are never detached in OnDispose, so the reconnect service keeps this
            // view model reachable.
            m_reconnect.IntervalElapsed += new EventHandler(Reconnect_IntervalElapsed);
            m_reconnect.ReconnectAborted += new EventHandler(Reconnect_ReconnectAborted);
            m_reconnect.ReconnectCompleted += new EventHandler(Reconnect_ReconnectCompleted);

            // set the reconnect to loop time quickly.
            m_reconnect.Interval = TimeSpan.FromMilliseconds(250);

            /////////////////////////
            // commands

            // refresh command.  Can be activated if the appliance is not connected.
            m_refreshCmd = new RelayCommand(
                (param) => RefreshApp(),
                (param) => Image.IsConnected == false,
                false);

            // connect command. Can be activated if the appliance is connected.
            m_connectCmd = new RelayCommand(
                (param) => ConnectApp(),
                (param) => Image.IsConnected == true,
                false);

            // stop reconnects command. Can be activated during a reboot.
            m_stopReconnect = new RelayCommand(
                (param) => StopReconnect(),
                (param) => IsReconnecting == true,
                false);

            // let's figure out the compatibility version number.
            string[] versionAndRevision = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Split(new char[] { '.' });
            UIDisplayVersion = "v ";
            for (int i = 0; i < versionAndRevision.Length && i < 3; ++i)
            {
                if (i != 0)
                    UIDisplayVersion += ".";
                UIDisplayVersion += versionAndRevision[i];
            }

            UICompatibilityVersion = "";
            for (int i = 0; i < versionAndRevision.Length && i < 2; ++i)
            {
                UICompatibilityVersion += versionAndRevision[i];
            }
        }
        #endregion Constructors

        #region Public members
        private void MainConnectionChanged(object sender, EventArgs e)
        {
            // new connection, show if this is the connected appliance. 
            OnPropertyChanged("ShowMainConnection");
        }

        public ApplianceImage Image { get; private set; }

        public bool IsSelected { get; set; }
        /// <summary>
        /// Resets progress before BeginReconnect, because the reconnect may complete at once and
        /// raise ReconnectCompleted during that call.
        /// </summary>
        private void Appliance_RebootRequested(object sender, RebootingEventArgs e)
        {
            // reset the restarting counters
            RebootingReason = e.Reason;
            RebootPercentage = 0;
            AttemptingReconnect = false;

            // This is the length of time we really expect the appliance to be down during an update.
            m_reconnect.ReconnectDuration = e.ReconnectDuration;

            // reset the counter used to help judge the amount of time waiting
            // while an application is restarting.
            count = 0;

            // set IsReconnecting
            IsReconnecting = true;

            // start the reconnect operation
            // we do this last because it may finish instantly if the connection resumes immediately.
            m_reconnect.BeginReconnect(Image.Address.ToString(), Image.Port, e.EstimatedDuration, false);
        }

        void Reconnect_ReconnectCompleted(object sender, EventArgs e)
        {
            IsReconnecting = false;
        }

        void Reconnect_ReconnectAborted(object sender, EventArgs e)
        {
            IsReconnecting = false;
        }

        void Reconnect_IntervalElapsed(object sender, EventArgs e)
        {
            // used to help judge the amount of time waiting.
            count++;

            // if the reconnect service is connecting...
            if (m_reconnect.Connecting == true)
            {
                // 100 percent through the expected bounce.
                RebootPercentage = 100;

                // indicate in the UI that we are reconnecting at this point.
                AttemptingReconnect = true;
            }
            // otherwise, while we are waiting.
            else
            {
                // we can draw a progress bar.
                TimeSpan delta = m_reconnect.Delay - m_reconnect.Remaining;
                // Fraction of the expected downtime already elapsed, for example 30 s into a 120 s
                // delay gives 0.25, shown as 25. A zero Delay gives NaN here, and Convert.ToInt32
                // then throws.
                double percent = (Convert.ToDouble(delta.Ticks) / (Convert.ToDouble(m_reconnect.Delay.Ticks)));
                RebootPercentage = Convert.ToInt32(Math.Round(percent * 100));

                // indicate that we're sitting around waiting to reconnect.
                AttemptingReconnect = false;
            }
        }
        #endregion Public members

        #region Protected members

        /// <summary>
        /// Only the image event is removed. The ConnectionChanged subscription stays on m_services.
        /// </summary>
        protected override void OnDispose()
        {
            // unregister from appliance reboots.
            Image.RebootRequested -= new EventHandler<RebootingEventArgs>(Appliance_RebootRequested);
        }

        public ObsProjStatusCollection StatusData { get { return Image.StatusData; } }

        /// <summary>
        /// Stores whether an appliance is rebooting.
        /// </summary>
        public bool IsReconnecting
        {
            get { return m_isReconnecting; }
            set
            {
                // Only raises notifications on a real change, and invalidates the stop command so
                // its CanExecute follows the state.
                if (m_isReconnecting != value)
                {
                    m_isReconnecting = value;
                    m_stopReconnect.Invalidate();
                    OnPropertyChanged("IsReconnecting");
                    OnPropertyChanged("ShowRebootItem");
                    OnPropertyChanged("ShowAttemptingReconnect");
                    OnPropertyChanged("ShowRebootWaiting");
                }
            }
        }

        private int m_rebootPercentage;

        /// <summary>
        /// Used to show a progress bar doing a reboot sequence when the Image appliance is restarted.
        /// </summary>
        public int RebootPercentage
        {
            get { return m_rebootPercentage; }
            set
            {
                if (m_rebootPercentage != value)
                {
                    m_rebootPercentage = value;
                    OnPropertyChanged("RebootPercentage");
                }
            }
        }

        private bool m_attemptingReconnect;

        /// <summary>
        /// Stores whether we've timed out, and are actively attempting a reconnect operation.
        /// </summary>
        public bool AttemptingReconnect
        {
            get { return m_attemptingReconnect; }
            set
            {
                if (m_attemptingReconnect != value)
                {
                    m_attemptingReconnect = value;
                    OnPropertyChanged("AttemptingReconnect");
                    OnPropertyChanged("ShowAttemptingReconnect");
                    OnPropertyChanged("ShowRebootWaiting");
                }
            }
        }

        private string m_rebootingReason;

        /// <summary>
        /// Used to show the reason for a reboot.
        /// </summary>
        public string RebootingReason
        {
            get { return m_rebootingReason; }
            set
            {
                if (m_rebootingReason != value)
                {
                    m_rebootingReason = value;
                    OnPropertyChanged("RebootingReason");
                }
            }
        }

        public string DisplayAddress { get { return string.Format("{0} ({1})", Image.HostName, Image.Address); } }

        public string DisplayVersion
        {
            get 
            {
                // A null version means the appliance has not reported one yet.
                if (Image.BfVersion == null)
                    return "unknown version";

                string[] versionAndRevision = Image.BfVersion.Split(new char[] { '.' });
                string displayVersion = "v ";
                for (int i = 0; i < versionAndRevision.Length && i < 3; ++i)
                {
                    if (i != 0)
                        displayVersion += ".";
                    displayVersion += versionAndRevision[i];
                }

                return displayVersion;
            }
        }

        public string VersionIncompatibleMessage
        {
            get
            {
                return "Appliance version (" + DisplayVersion + ") is not compatible with the current valreNo Manager version (" + UIDisplayVersion + ").";
            }
        }

        public Visibility VersionIncompatibleMessageVisibility
        {
            get { return (IsApplianceVersionCompatibleWithUIVersion() == false ? Visibility.Visible : Visibility.Collapsed); }
        }

        /// <summary>
        /// Show the "Refresh" button if the image is not connected already.
        /// </summary>
        public Visibility ShowRefresh 
        { 
            get 
            { 
                return (Image.IsConnected == false ? Visibility.Visible : Visibility.Collapsed); 
            } 
        }

        /// <summary>
        /// Show the "Connect" button if the image is connected already.
        /// </summary>
        public Visibility ShowConnect
        {
            get
            {
                return (Image.IsConnected == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Whether to show the reboot item.
        /// </summary>
        public Visibility ShowRebootItem
        {
            get
            {
                return (IsReconnecting == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Whether to show the "Attempting Reconnects" field.
        /// </summary>
        public Visibility ShowAttemptingReconnect
        {
            get
            {
                return (IsReconnecting == true && AttemptingReconnect == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Whether to show the "Reboot Waiting" field.
        /// </summary>
        public Visibility ShowRebootWaiting
        {
            get
            {
                return (IsReconnecting == true && AttemptingReconnect == false ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Whether to show the "Needs To Be Restarted" field.
        /// </summary>
        public Visibility ShowNeedsAttention
        {
            get
            {
                return (Image.NeedsAttention == false ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        /// <summary>
        /// Whether or not to show a label indicating that this is the main connection.
        /// </summary>
        public Visibility ShowMainConnection
        {
            get {
                bool ret = false;
                if(m_services.IsConnected == true)
                {
                    // Either the host name or the address string may identify the main connection,
                    // depending on how it was connected.
                    if(m_services.ConnectedHost == Image.HostName ||
                       m_services.ConnectedHost == Image.Address.ToString())
                    {
                        ret = true;
                    }
                }
                return (ret == true ? Visibility.Visible : Visibility.Collapsed );
            }
        }

        /// <summary>
        /// Brush to use when displaying the mode of the appliance.
        /// </summary>
        public Brush ModeTextBrush
        {
            get
            {
                if (Image.Mode == Mode.Running)
                    return System.Windows.Media.Brushes.Green;

                // Including standby.
                return System.Windows.Media.Brushes.DarkRed;
            }
        }

        /// <summary>
        /// The mode of the appliance.
        /// </summary>
        public ConfigObjMode ApplianceMode
        {
            get
            {
                switch (Image.Mode)
                {
                    case Mode.Suspended:
                        return ConfigObjMode.Stopped;
                    case Mode.Running:
                        return ConfigObjMode.Running;

                    // all other modes
                    default:
                        return ConfigObjMode.Stopped;
                }
            }
        }

        /// <summary>
        /// Check if the appliance is compatible with this version of the UI.
        /// </summary>
        /// <returns>True for compatible, false for not compatible.</returns>
        public bool IsApplianceVersionCompatibleWithUIVersion()
        {
            // Unknown compatibility
            if (Image.BfVersion == null)
                return false;

            // extract version numbers
            string[] versionAndRevision = Image.BfVersion.Split(new char[] { '.' });
            // No separator is used, so "1.23" and "12.3" both give "123" and compare as equal.
            string compatibilityVersion = "";
            for (int i = 0; i < versionAndRevision.Length && i < 2; ++i)
            {
                compatibilityVersion += versionAndRevision[i];
            }

            // test if compatible
            if(UICompatibilityVersion == compatibilityVersion)
                return true;

            return false;
        }

        /// <summary>
        /// Gray out UI elements if the appliance is not compatible with the currently installed UI.
        /// </summary>
        public double ShowConnectedOpacity 
        {
            get
            {
                // An incompatible appliance is always dimmed, whatever its connection state.
                if (IsApplianceVersionCompatibleWithUIVersion())
                {
                    if (Image.IsConnected == true)
                        return 1.0;
                    else
                        return .50;
                }
                else
                    return .50;
            }
        }

        private RelayCommand m_refreshCmd;

        /// <summary>
        /// Command used to refresh the selected application.
        /// </summary>
        public ICommand RefreshCmd { get { return m_refreshCmd; } }

        /// <summary>
        /// Execute the Refresh command to attempt to try to reconnect to a closed socket.
        /// </summary>
        public void RefreshApp()
        {
            // Skipped when already connected, so repeated clicks start no second connect.
            if (Image.ConnectionState != ConnectionState.Connected)
                Image.ConnectAsync(m_dispatcher);
        }

        private RelayCommand m_stopReconnect;

        /// <summary>
        /// Command used to stop reconnects.
        /// </summary>
        public ICommand StopReconnectCmd { get { return m_stopReconnect; } }

        /// <summary>
        /// Stop the reconnect process.
        /// </summary>
        public void StopReconnect()
        {
            m_reconnect.EndReconnect();
        }

        private RelayCommand m_connectCmd;

        /// <summary>
        /// Command used to connect to an appliance and/or make it the main connection.
        /// </summary>
        public ICommand ConnectCmd { get { return m_connectCmd; } }

        /// <summary>
        /// Execute the Connect command to try to connect to an appliance (make the main connection).
        /// </summary>
        public void ConnectApp()
        {
            // Only an appliance that is already connected can become the main connection.
            if (Image.ConnectionState == ConnectionState.Connected)
                m_services.Connect(Image.Address.ToString(), Image.Port);
        }

        private ICommand m_removeCmd;

        /// <summary>
        /// Command used to remove an appliance from the image collection.
        /// </summary>
        public ICommand RemoveCmd 
        {
            get
            {
                if (m_removeCmd == null)
                    m_removeCmd = new RelayCommand((param) => RemoveApp(), false);
                return m_removeCmd;
            }
        }

        /// <summary>
        /// Execute the Remove command to remove this appliance from the list of appliances.
        /// </summary>
        public void RemoveApp()
        {
            // if a query service isn't defined, just remove.
            // this avoids null pointer issues and allows the code to run sans UI in a *Runner.
            if (QueryBehavior.QueryService == null ||
                QueryBehavior.QueryService.Query(QueryType.YesNo, "Confirm Remove", "Are you sure you want to remove this appliance?") == true)
            {
                // stop reconnect sequence, if in progress.
                if (m_reconnect.ReconnectInProcess == true)
                    m_reconnect.EndReconnect();

                // disconnect from the image/appliance
                Image.Disconnect();

                // remove from the list
                m_images.Remove(Image);
            }
        }

        #endregion Protected members
    }
}
