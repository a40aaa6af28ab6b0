/*
 * Starts the application: makes sure the shared data folder exists under the machine-wide
 * application data folder, builds every service, and registers all of them in one
 * ServicesContainer.Create call. Only after that are settings loaded, plugins read from the
 * Plugins subfolder and the home initialised. Then the main window is shown, navigated to the home
 * target, and the heartbeat is started. OnExit undoes this, relying on the fields set during
 * OnStartup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using SELLELIN.ApplianceManager;
using SELLELIN.ApplianceManager.HomeNamespace;
using SELLELIN.ApplianceManager.Main;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.ApplianceManager.ServiceImplementations.Logging;
using SELLELIN.ApplianceManager.ServiceImplementations.Navigation;
using SELLELIN.AppliancePluginLibrary;

namespace ApplianceMgr
{
    /// <summary>
    /// Start of the Appliance Manager: creates the services, hands them to the ServicesContainer
    /// and shows the home page. The data folder is the one SelraTec (010) updates. ApplianceMgr.exe
    /// (launcher/) creates it from ApplianceManager.dll and runs it.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept as fields because OnExit needs them again to stop, dispose or save.
        /// </summary>
        private FileLogger m_logger;
        private Serializer m_serializer;
        private Home m_home;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Devices", "Appliance Manager");
            // CreateDirectory does nothing when the folder already exists, and it guarantees a
            // folder for the log and Settings.xml paths below.
            Directory.CreateDirectory(dataFolder);

            var main = new MainWindow() { PlatformDataFolder = dataFolder };
            m_logger = new FileLogger(Path.Combine(dataFolder, "AppMgr.Log"));
            m_serializer = new Serializer(Path.Combine(dataFolder, "Settings.xml"));
            m_home = new Home() { ConnectDelay = Home.HEARTBEAT_DURATION };
            var plugins = new PluginManager();
            var navigation = new NavigationController() { Host = main };
            var layout = new LayoutController();
            var screenOverlays = new OverlayManager(layout);
            // The screen overlay manager is handed to the window's overlay container, while the
            // modal manager below draws into the modal canvas, shield and content area instead.
            main.overlayContainer.OverlayManager = screenOverlays;
            var modalOverlays = new ModalOverlayManager(layout, main.modalCanvas, main.shield, main.contentArea);

            // The version reported is the one of the executing assembly.
            ServicesContainer.Create(Assembly.GetExecutingAssembly().GetName().Version, main, m_logger, m_serializer, m_home,
                plugins, navigation, screenOverlays, modalOverlays, new MessageBoxService(), new Session(), new LoginController(),
                main.toolbox, new PingService() { Retries = 1, Timeout = TimeSpan.FromSeconds(1) },
                new SELLELIN.AppliancePluginLibrary.Help.Help(Path.Combine(dataFolder, "bin", "ATMHelp.chm")));

            UpdateTool.CheckForUpdateInProgress();

            m_serializer.Load();
            plugins.Load(Path.Combine(dataFolder, "Plugins"));
            // The home is initialised before it is wrapped as the navigation's Home target, which
            // the first Navigate below uses.
            m_home.Init();
            navigation.Home = new HomeNavTarget(m_home);
            main.Init();

            // Setting MainWindow makes Application.Current.MainWindow refer to this window.
            MainWindow = main;
            main.Show();
            navigation.Navigate(navigation.Home);
            // The heartbeat starts last, once the home page is already shown.
            m_home.StartHeartbeat();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The heartbeat is stopped before the home is disposed, and the logger is disposed
            // only after the user settings are saved.
            m_home.StopHeartbeat();
            m_home.Dispose();
            SELLELIN.ApplianceManager.Properties.Settings.Default.Save();
            m_logger.Dispose();
            base.OnExit(e);
        }
    }
}
