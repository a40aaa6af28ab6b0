/*
 * Holds the application-wide services that view models elsewhere reach statically, such as the
 * overlays, the message box and the worker task factory. Create assigns every property, mostly
 * from its arguments. The setters are private, so Create is the only way to set them, and they
 * read as null until it runs. Create also builds two of the services itself from the others.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.AppliancePluginLibrary.Help;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary
{
    public static class ServicesContainer
    {
        /// <summary>
        /// This is a public field rather than a property, so code outside Create can also change
        /// it.
        /// </summary>
        public static Version ApplianceManagerVersion;

        public static IMain Main { get; private set; }

        public static ILogger Log { get; private set; }

        public static ISerializer Serializer { get; private set; }

        public static IApplianceManager ApplianceManager { get; private set; }

        public static IPluginManager PluginManager { get; private set; }

        public static INavigationController Navigation { get; private set; }

        public static IOverlayManager ScreenOverlays { get; private set; }

        public static IModalOverlayManager ModalOverlays { get; private set; }

        public static IMessageBox MessageBox { get; private set; }

        public static ISession Session { get; private set; }

        public static ILoginController Login { get; private set; }

        public static IToolbox Toolbox { get; private set; }

        public static IPingService Ping { get; private set; }

        public static DragDropUtility DragDropManager { get; private set; }

        public static IHelp Help { get; private set; }

        public static TaskFactory WorkerTasks { get; private set; }

        /// <summary>
        /// Create infrastructure services.
        /// </summary>
        /// <param name="appMgr">The appliance manager.</param>
        public static void Create(Version version, IMain main, ILogger logger, ISerializer serializer, IApplianceManager appMgr,
            IPluginManager pluginMgr, INavigationController navCtrl, IOverlayManager screenOverlays,
            IModalOverlayManager modalOverlays, IMessageBox msgBox, ISession session, ILoginController login,
            IToolbox toolbox, IPingService ping, IHelp help)
        {
            ApplianceManagerVersion = version;

            Main = main;
            Log = logger;
            Serializer = serializer;
            ApplianceManager = appMgr;
            PluginManager = pluginMgr;
            Navigation = navCtrl;
            ScreenOverlays = screenOverlays;
            ModalOverlays = modalOverlays;
            MessageBox = msgBox;
            Session = session;
            Login = login;
            Toolbox = toolbox;
            Ping = ping;
            Help = help;

            // Uses Main, assigned just above, so the main window must already exist. Content that
            // is not a UIElement is passed on as null.
            DragDropManager = new DragDropUtility(Main.GetMainWindow().Content as UIElement);
            // TaskScheduler.Default queues work on the thread pool, so operations given this
            // factory run off the UI thread.
            WorkerTasks = new TaskFactory(TaskScheduler.Default);
        }
    }
}
