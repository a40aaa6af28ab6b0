using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Input;

using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.Tasking;

using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.Appliance;

using MvvmPearls;
using MvvmPearls.Commands;
using MvvmPearls.Threading;


namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    public partial class NetworkScreen : UserControl
    {
        #region Member Variables

        /// <summary>
        /// Network settings of the appliance
        /// </summary>
        NetworkSettings m_settings;

        /// <summary>
        /// How many additional times should we attempt to get the network settings?
        /// </summary>
        int m_retries;

        /// <summary>
        /// Number of retries. Due to an appliance bug, we might get exceptions when retrieving the network settings.
        /// </summary>
        const int NUM_RETRIES = 3;

        /// <summary>
        /// The appliance for whom we are displaying information
        /// </summary>
        IAppliance m_appliance;
        #endregion

        #region Construction
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public NetworkScreen()
        {
            this.InitializeComponent();
            // The name is filled in on Loaded because Init can run before the control is in the
            // visual tree.
            this.Loaded += new RoutedEventHandler(NetworkScreen_Loaded);
        }

        /// <summary>
        /// Event handler called when the user control has been loaded
        /// </summary>
        /// <param name="sender">user control</param>
        /// <param name="e">some args</param>
        void NetworkScreen_Loaded(object sender, RoutedEventArgs e)
        {            
            // A disconnected appliance keeps the previous name text instead of showing a stale
            // name.
            if (m_appliance != null && !m_appliance.IsDisconnected)
            {
                appName.Text = m_appliance.Name;
            }
        }

        /// <summary>
        /// Initializes the screen to be specific to a certain appliance
        /// </summary>
        /// <param name="appliance">the appliance with whom we are interacting</param>
        public void Init(IAppliance appliance)
        {
            // Init must run before the screen is used; LoadNetworkSettings and the diagnostics
            // button both depend on m_appliance.
            m_appliance = appliance;            
            ComputerNameViewModel = new ComputerNameViewModel(appliance);
            computerName.DataContext = ComputerNameViewModel;

            //Setup the load operation
            LoadNetworkSettings = new CommandOperation(this,
                                                       m_appliance.Comm,
                                                       () =>
                                                       {
                                                           return new GetNetworkSettingsCommand();
                                                       },
                                                       HandleResponse,
                                                       null,
                                                       DuplicateProcessMode.Allow) { Description = "Loading network adapter settings" };
            // Subscribed before any Start, so the very first failure already counts toward the
            // retries.
            LoadNetworkSettings.Finished += LoadNetworkSettings_Finished;

            //Hook up the load button
            loadingSettingsCtrl.Operation = LoadNetworkSettings;
            
            //If we are already loaded, initialize the screen
            if (m_appliance.IsLoaded)
            {
                // If the appliance loaded before Init, no Load.Finished event will come for that
                // load, so settings are requested now.
                InitSettings();
            }

            // Each later successful appliance load reloads the settings and resets the retry
            // budget.
            m_appliance.Load.Finished += new EventHandler<EventArgs<StatusResult>>(m_appliance_Loaded);
        }

        /// <summary>
        /// Handle a response from the appliance to set the network settings
        /// </summary>
        /// <param name="resp"></param>
        StatusResult HandleResponse(CommandResponse resp)
        {
            GetNetworkSettingsResponse gResp = resp as GetNetworkSettingsResponse;
            // Both the response type and the GotNetworkSettings status must match; anything else counts
            // as a failure and triggers a retry.
            if (gResp != null && resp.Status == CommandResponse.CommandStatus.GotNetworkSettings)
            {
                m_settings = gResp.Settings;
                // The adapter list is bound to UI controls, so it is rebuilt on the UI thread.
                Execute.OnUIThread(SetupNetworkAdapters);
                return new StatusResult(StatusResult.Type.Successful, "Network settings loaded successfully");
            }

            return new StatusResult(StatusResult.Type.Error,
                "An error occurred while getting the network settings. ");
        }

        /// <summary>
        /// Retries loading the settings on failure, or reports the error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LoadNetworkSettings_Finished(object sender, Tools.EventArgs<StatusResult> e)
        {
            //Attempt to retry loading the settings until we've reached the maximum retry time
            if (!e.Value.Successful)
            {
                // With NUM_RETRIES = 3 there can be up to four attempts in total, and only the
                // last failure is shown to the user.
                if (m_retries > 0)
                {
                    m_retries--;
                    // A success leaves m_retries as it is; it is reset only by InitSettings.
                    LoadNetworkSettings.Start();
                }
                else
                {
                    ServicesContainer.MessageBox.Show(e.Value.Detail, "Error",
                                                      System.Windows.MessageBoxButton.OK,
                                                      System.Windows.MessageBoxImage.Error,
                                                      System.Windows.MessageBoxResult.OK);
                }
                
            }
        }

        /// <summary>
        /// Event handler called when the appliance has been successfully loaded
        /// </summary>
        /// <param name="sender">the appliance</param>
        /// <param name="e">some additional parameters</param>
        void m_appliance_Loaded(object sender, EventArgs<StatusResult> e)
        {
            if (e.Value.Successful)
            {
                InitSettings();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The view model responsible for hostname settings
        /// </summary>
        public ComputerNameViewModel ComputerNameViewModel { get; private set; }

        /// <summary>
        /// The operation called to retrieve the network settings
        /// </summary>
        public CommandOperation LoadNetworkSettings { get; private set; }

        /// <summary>
        /// The appliance to/from which we are sending/retrieving commands
        /// </summary>
        public IAppliance Appliance
        {
            get
            {
                return m_appliance;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the appliance was unloaded.
        /// Clears the settings and the displayed adapters.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void Unload(object sender, EventArgs args)
        {
            m_settings = null;
            AdapterArea.ItemsSource = null;
        }

        /// <summary>
        /// Given a set of network settings, update the current network settings
        /// </summary>
        /// <param name="newSettings"></param>
        public void UpdateSettings(NetworkSettings newSettings)
        {
            m_settings = newSettings;
            SetupNetworkAdapters();
        }

        /// <summary>
        /// Setup the screen for the appliance model we have
        /// </summary>
        void InitSettings()
        {
            // Resets the retry budget before each fresh load.
            m_retries = NUM_RETRIES;
            LoadNetworkSettings.Start();

            //Setup the FQDN global setting box
            Execute.OnUIThread(() =>
            {
                // The text is set here only once the control is loaded; otherwise the Loaded
                // handler sets it.
                if (IsLoaded)
                {
                    appName.Text = Appliance.Name;
                }
            }
            );
        }

        /// <summary>
        /// Setup the network adapters to be displayed
        /// </summary>
        void SetupNetworkAdapters()
        {
            List<NetAdapterSettingsVM> adapterVMList = new List<NetAdapterSettingsVM>();
            // Throws if m_settings is null, for example after Unload, so it should run only after
            // a successful load or UpdateSettings.
            foreach (NetworkAdapterSettings adapSetting in m_settings.AdapterSettings)
            {
                // Each adapter gets every other adapter, matched by Name, so it can compare
                // against its siblings; two adapters with the same name would each leave the other
                // out.
                NetAdapterSettingsVM curVM = new NetAdapterSettingsVM(adapSetting,
                                                                      m_settings.AdapterSettings.Where(adap => adap.Name != adapSetting.Name).ToList(),
                                                                      m_appliance,
                                                                      this.Dispatcher);
                curVM.NotifyBehavior.Notify += MessageBoxService.NotifyService;
                curVM.QueryBehavior.QueryService = MessageBoxService.GetService();
                adapterVMList.Add(curVM);
            }

            // Replaces the whole list, so the previous view models and their bindings are dropped.
            AdapterArea.ItemsSource  = adapterVMList;   
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Event handler when the user has requested the network diagnostics
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">event args</param>
        void NetworkDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            NetworkDiagnosticsCtrl netDiag = new NetworkDiagnosticsCtrl();
            netDiag.Init(m_appliance);

            // FindOrOpen may reuse an open diagnostics overlay, in which case this new control is
            // not shown.
            OverlayDetails details = new OverlayDetails(netDiag) { Width = 600, Height=500 };
            ServicesContainer.ScreenOverlays.FindOrOpen<NetworkDiagnosticsCtrl>(details);
        }

        /// <summary>
        /// Called when the user wants context sensitive help.
        /// Shows the help associated with this screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The number 2 selects this screen's help topic.
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 2);
        }


        #endregion
    }
}
