using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System;
using System.Text;
using System.Windows;

namespace MassUpdateTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        /// <summary>
        /// Filled only by Application_Startup, and only when at least one argument is passed, so it
        /// stays null rather than an empty array when there are none.
        /// </summary>
        public static string[] args;

        /// <summary>
        /// UI-thread exceptions go to the dispatcher handler, which keeps the app running after the
        /// first. Exceptions on other threads, and later UI-thread ones, go to the domain handler,
        /// which always terminates the process.
        /// </summary>
        public App()
        {
            //Hook into unhandled exceptions that happen on the UI thread so that the app can handle it.
            this.Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            // ... and handle exceptions on non-UI thread
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(domain_UnhandledException);
        }

        /// <summary>
        /// Only the first exception is logged, and no dialog is shown. Setting Handled stops the
        /// dispatcher from escalating it, so the app carries on; a later one is left unhandled.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (!handlingEx)
            {
                handlingEx = true;
                HandleException(false, e.Exception);
                e.Handled = true;
            }
            //else: unhandled exception during handling => left unhandled, no further processing here
            //(FailFast will occur in domain_UnhandledException() so we don't need to call  it here)
        }
        /// <summary>
        /// Set by whichever handler runs first and never cleared in this class, so only one
        /// exception per process is logged and reported.
        /// </summary>
        private bool handlingEx = false;
        /// <summary>
        /// Limits the nested-error message box to a single showing.
        /// </summary>
        private bool handlingNestedEx = false;
        
        private  void domain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not derive from Exception; such objects take the else branch.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                if (!handlingEx)
                {
                    handlingEx = true;
                    HandleException(true, ex);
                }
                else
                {
                    //unhandled exception in exception handler
                    if (!handlingNestedEx)
                    {
                        //stop endless loop
                        handlingNestedEx = true;
                        MessageBox.Show(ex.Message, "Nested Fatal Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                //The .NET runtime will attempt to log and offer debug of all such unhandled exceptions upon return of each call to this event handler.
                //Calling FailFast() here will override this and forces the application to terminate with the error dialog
                Environment.FailFast(ex.Message);
            }
            else
            {
                MessageBox.Show("An unknown fatal error has occurred!\n" + e.ExceptionObject.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                Environment.FailFast("A fatal error has occurred!");
            }
        }
        /// <summary>
        /// Appends the exception to FatalErrorLog.log under the base user folder, then sends it to
        /// the current appliance if one is connected. showMsg is true only on the domain path,
        /// where the dialog comes first because the process ends right after.
        /// </summary>
        private void HandleException(bool showMsg, Exception ex)
        {
            //Now get the path where the log will be located.
            string log = string.Format("{0}\\FatalErrorLog.log", MassUpdateUtils.GetBaseUserFolder());
            //Create a builder to be used to create the ending message.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format("A fatal error has occurred: {0}", ex.Message));
            builder.AppendLine();
            builder.AppendLine("Details of this error are being logged to this file: ");
            builder.AppendLine(log);
            builder.AppendLine();
            builder.AppendLine("Contact SELLELIN");
            
            if (showMsg)
            {
                //Show the mesage to the user.
                MessageBox.Show(builder.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            //get the application version and add it to the log.
            System.Reflection.AssemblyName ssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            // Opened in append mode, so successive failures accumulate in one file. The folder
            // must already exist.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(log, true);
            // Arguments are passed timestamp first, but the format prints the version first.
            sw.WriteLine(string.Format("Version: {1} Timestamp: {0}: ", DateTime.Now.ToString(), ssemblyName.Version));
            sw.WriteLine(ex.ToString());
            sw.WriteLine();
            sw.Close();

            if (showMsg)
            {
                //Show the SELLELIN support site.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.sellelin.com/ecustomer_enu/start.swe?SWECmd=Login&SWECM=S&SWEHo=www.sellelin.com") { UseShellExecute = true });
            }
            
            //Last send a message to tManager that will log the message on the instrument error log
            //in the eATM. This is good for debugging and problem analysis purposes.

            //crate the command
            LogMessageCommand cmd = new LogMessageCommand(LogType.SYSTEM, "UI exception: " + ex.ToString());

            //get the currect active appliance.
            
            if (CurAppliance != null)
            {
                //if the appliance exists send the command.
                if (CurAppliance.IsConnected)
                {
                    // Skipped when no appliance is set or it is disconnected; the local log still
                    // holds the entry.
                    CurAppliance.Comm.SendCommand(cmd);
                }
            }
        }

        public static Appliance CurAppliance { get; private set; }
        
        /// <summary>
        /// Null until the main window exists, or if it is not a MassUpdateWindow.
        /// </summary>
        public static MassUpdateWindow MainWindow
        {
            get { return Current.MainWindow as MassUpdateWindow; }
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption)
        {
            return MessageBox.Show(MainWindow, message, caption);
        }
        public static MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon,
                                                        MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            return MessageBox.Show(MainWindow, text, caption, buttons, icon, defaultResult, options);
        }

        public static MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button,
                                                        MessageBoxImage icon, MessageBoxResult def)
        {

            return MessageBox.Show(MainWindow, message, caption, button, icon, def);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0) args = e.Args;
        }
    }

    /// <summary>
    /// An exception that is raised when a batch command execution failed.
    /// </summary>
    class FailedCommandException : Exception
    {
        public FailedCommandException(string message) : base(message) { }
    }
}
