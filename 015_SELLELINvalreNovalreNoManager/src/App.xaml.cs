/*
 * Sets up the Manager application. A static constructor builds the shared Appliance, with one
 * object factory feeding both the appliance and its command factory, and creates the license
 * activation. The instance constructor hooks the dispatcher and app-domain unhandled-exception
 * handlers, which write to a per-user log file and, for domain faults, end the process. The
 * editing methods start a separate editor process for a project. Online editing passes quoted
 * address, port, project and user arguments and hands the password through PasswordVariable;
 * offline editing passes a file name. Both first try to bring an editor window that is already
 * open to the front. At startup the command-line arguments are kept in args and any handed-over
 * password is appended to them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.InterfaceControls;
using Util = SELLELIN.valreNo.InterfaceControls.Util;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.valreNo.valreNoManager.ManagerObjects;
using System.Diagnostics;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Security;
using System.Globalization;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Constants
        public static readonly TimeSpan POLL_PERIOD = TimeSpan.FromSeconds(3);
        public const string ManagerToolTitle = "valreNo Manager";
        /// <summary>
        /// Window title that Win32.BringWindowToFront searches for, together with the appliance or
        /// file name and the project, to find an editor window that is already open.
        /// </summary>
        public const string ConfigToolTitle = "tManager eATM Project Editor";
        /// <summary>
        /// Environment variable in which the Manager and the Configuration Tool hand the password
        /// to each other, so that it does not show on the command line.
        /// </summary>
        public const string PasswordVariable = "VALRENO_PASSWORD";
        #endregion

        #region Properties

        /// <summary>
        /// Filled by Application_Startup and null when the program started with no arguments, so
        /// readers must check for null before indexing.
        /// </summary>
        public static string[] args = null;

        /// <summary>
        /// Created once in the static constructor; the private setter means no code outside App can
        /// replace it.
        /// </summary>
        public static Appliance CurAppliance
        {
            get;
            private set;
        }
        /// <summary>
        /// Evaluates to null while the application's main window is unset or is not a MainWindow.
        /// </summary>
        public static MainWindow MainWindow
        {
            get { return Current.MainWindow as MainWindow; }
        }
        #endregion


        #region Construction

        /// <summary>
        /// Runs before App is first used. The same MgrConfigObjectFactory instance goes to both the
        /// Appliance and its ManagerCommandFactory, so both build objects from a single factory.
        /// </summary>
        static App()
        {
            MgrConfigObjectFactory mgrConfigObjFactory = new MgrConfigObjectFactory();
            CurAppliance = new Appliance(mgrConfigObjFactory, new ManagerCommandFactory(mgrConfigObjFactory));

            // ShowMessageBox and LicenseUpdateCallback are handed over as callbacks, so license
            // activation reports through the main window's message box and stores its results on
            // CurAppliance.
            LicenseActivation = new SELLELIN.valreNo.EditModel.LicenseActivation(ShowMessageBox, LicenseUpdateCallback);

            Util.CheckAndCopyDemoFiles();
        }

        #endregion Construction

        #region Members

        /// <summary>
        /// Set by the first exception handled on either path. Later exceptions then skip
        /// HandleException, so an error raised while logging does not start another round of
        /// logging.
        /// </summary>
        bool handlingEx;
        /// <summary>
        /// Makes sure the "Nested Fatal Error" box is shown at most once.
        /// </summary>
        bool handlingNestedEx;
         public static EditModel.LicenseActivation LicenseActivation;


        #endregion Members


        #region Methods

        // Generic Exception Handler.  Hopefully it never needs to be called.
        public App()
        {
            // Dispatcher exceptions are marked handled and the application keeps running.
            // Exceptions from other threads reach domain_UnhandledException, which ends the
            // process.
            Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            System.Threading.Thread.GetDomain().UnhandledException += domain_UnhandledException;
        }

        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (!handlingEx)
            {
                handlingEx = true;

                // With showMsg false, a UI-thread exception shows no box and opens no support
                // page; it is only written to the log file and, if connected, to the appliance
                // log.
                HandleException(false, e.Exception);
            }

            // This is set even when handlingEx was already true, so every dispatcher exception is
            // swallowed but only the first one is logged.
            e.Handled = true;
        }

        void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception. In that case ex is null and only the
            // generic message below is shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                if (!handlingEx)
                {
                    handlingEx = true;

                    HandleException(true, ex);
                }
                else if (!handlingNestedEx)
                {
                    handlingNestedEx = true;

                    MessageBox.Show(
                        ex.Message,
                        "Nested Fatal Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }

                // FailFast ends the process at once, without finally blocks or further handlers,
                // so the return below it is not reached.
                Environment.FailFast(ex.Message);

                return;
            }
            else
            {
                MessageBox.Show("An unknown fatal error has occurred!\n" + e.ExceptionObject.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            Environment.FailFast("A fatal error has occurred!");
        }

        /// <summary>
        /// Builds a message that names the log file and optionally shows it. It then appends
        /// version, timestamp and the full exception text to FatalErrorLog.log in the user's base
        /// folder, optionally opens a support web page, and finally sends the exception text to the
        /// appliance log.
        /// </summary>
        private void HandleException(bool showMsg, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("A fatal error has occurred: " + ex.Message);
            sb.AppendLine("");

            sb.AppendLine("Details of this error are being logged to this file: ");

            String fileName = Util.GetBaseUserFolder() + "\\FatalErrorLog.log";
            
            sb.AppendLine(fileName);
            sb.AppendLine("");
            sb.AppendLine("Contact SELLELIN");

            if (showMsg)
            {
                MessageBox.Show(sb.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            StreamWriter writer;
            String buildNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // AppendText creates the file if it is missing and appends otherwise, so the log
            // collects every fatal error across runs.
            writer = File.AppendText(fileName);
            writer.WriteLine("Version: " + buildNumber + " Timestamp: " + DateTime.Now.ToString() + ": ");
            writer.WriteLine(ex.ToString());
            writer.WriteLine();
            writer.Close();

            if (showMsg)
            {
                Process.Start("http://support.example/ecustomer_enu/start.swe?SWECmd=Login&SWECM=S&SWEHo=support.example");
            }

            LogMessageCommand logMsgCommand = new LogMessageCommand(LogType.SYSTEM, "UI exception: " + ex.ToString());
            // Without a connection, the error is recorded only in the local file.
            if (CurAppliance != null && CurAppliance.IsConnected)
            {
                CurAppliance.Comm.SendCommand(logMsgCommand);
            }
        }

        /// <summary>
        /// Picks online or offline editing from the appliance's configuration type. Online editing
        /// uses the appliance's stored credentials; offline editing uses only its file name.
        /// </summary>
        internal static void DoEditProject(Appliance app, string projectName)
        {
            if (app.ConfigurationType == EditModel.ManagerObjects.ConfigType.Online)
            {
                DoEditProject(app.ComputerName, app.Host, app.Port, projectName, app.Username, app.Password);
            }
            else
            {
                DoEditOfflineProject(app.FileName, projectName);
            }
        }

        internal static void DoEditOfflineProject(string filename, string project)
        {
            // If an editor window is already open for the same file and project, it is brought
            // forward instead of starting a second process.
            if (!Win32.BringWindowToFront(ConfigToolTitle, filename, project))
            {
                // The arguments are the quoted file name, the literal marker OFFLINE, and the
                // quoted project.
                Process proc = Process.Start(
                    System.Windows.Forms.Application.StartupPath + "\\ConfigTool",
                    string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", QuoteArgument(filename), "OFFLINE", QuoteArgument(project)));                
            }
        }

        internal static void DoEditProject(string applianceName, string addr, int port, string project, string user, string password)
        {
            // When there is no permission set, the project opens without any check. Otherwise the
            // user needs the OPEN permission built for this specific project.
            if (CurAppliance.UserPermissions == null || CurAppliance.UserPermissions.CheckPermission(CurAppliance.Username, Permission.BuildName(project, Permission.OPEN.Name)))
            {
                if (!Win32.BringWindowToFront(ConfigToolTitle, applianceName, project))
                {
                    string appName = System.Windows.Forms.Application.StartupPath + "\\ConfigTool.exe";
                    // The argument order is address, port, project, user; the editor reads them by
                    // position and takes the password from its own environment (PasswordVariable).
                    string args = string.Format("{0} {1} {2} {3}", QuoteArgument(addr), port, QuoteArgument(project), QuoteArgument(user));
                    ProcessStartInfo startInfo = new ProcessStartInfo(appName, args);
                    // EnvironmentVariables only take effect with UseShellExecute false. The child
                    // then gets this process's environment plus the password.
                    startInfo.UseShellExecute = false;
                    startInfo.EnvironmentVariables[PasswordVariable] = password;
                    Process proc = Process.Start(startInfo);
                }
            }
            else
            {
                ShowMessageBox("You do not have access to this project. Contact your administrator about getting privileges for viewing this project.",
                    "Not Accessible", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Wraps a command line argument in quotes so that spaces and quotes inside it stay part of that argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null or empty input becomes an explicit pair of quotes, so the argument still keeps
            // its position.
            if (string.IsNullOrEmpty(value))
                return "\"\"";

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted but not written until the next character shows what they
            // precede. Before a quote, each one is doubled and one more escapes the quote, so say
            // "hi" becomes "say \"hi\"". Before anything else, they are written unchanged.
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped. For
            // example, C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption)
        {
            return MessageBox.Show(MainWindow, message, caption);
        }

        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            return MessageBox.Show(MainWindow, text, caption, buttons, icon, defaultResult, options);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(MainWindow, message, caption, button, icon);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult def)
        {
            return MessageBox.Show(MainWindow, message, caption, button, icon, def);
        }


        #endregion Methods

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // args is set only when there is at least one argument, so it stays null otherwise.
            // A password handed over in PasswordVariable is read once, taken out of the
            // environment and added as the last argument, where it stands when given by hand.
            if (e.Args != null && e.Args.Length > 0)
                args = e.Args;
            string password = Environment.GetEnvironmentVariable(PasswordVariable);
            // With no arguments, the variable is left untouched and the password is ignored.
            if (args != null && password != null)
            {
                // Clearing the variable keeps the password out of the environment of processes
                // started later.
                Environment.SetEnvironmentVariable(PasswordVariable, null);
                // Example: arguments {a, b} with a handed-over password p become {a, b, p}.
                args = args.Concat(new string[] { password }).ToArray();
            }
        }

        /// <summary>
        /// Called by LicenseActivation. It stores the license data on the current appliance and
        /// then calls SetJavaIconVisibility, so MainWindow must already exist when it runs.
        /// </summary>
        public static void LicenseUpdateCallback(EditModel.LicenseInfo licenseInfo)
        {
             CurAppliance.licenseInfo = licenseInfo;
             MainWindow.SetJavaIconVisibility();
        }
             
    }
}
