/*
 * Runs a one-time update on a background task started at startup. After a delay it stops any
 * running ApplianceMgr processes, copies the staged files from the bin\TEMP folder under the
 * common application data folder over the bin folder, and deletes the staging folder. It then
 * launches the appliance manager executable and kills its own process. Results reach MainWindow by
 * invoking its Set* methods on the dispatcher that MainWindow stores in the public dispatcher
 * field. While that field is null, nothing is shown. Steps from the copy onward go to a FileLogger
 * whose path is kept in LogFileName for the log viewer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SelraTec
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// File name appended to the Program Files (x86) folder to build the path that
        /// LaunchAppMgrExecThenCommitSuicide starts.
        /// </summary>
        private static readonly string APPMGR_EXE = "ApplianceMgr.exe";
        /// <summary>
        /// A staged file with exactly this name is left out of the copy, and the name also appears
        /// in the launch log line.
        /// </summary>
        private static readonly string SELRATEC_EXE = "SelraTec.exe";

        /// <summary>
        /// Created only after the process check in UpdateImpl, so it is null before then and
        /// LogMessage ignores calls. After Dispose it still exists, but its writes are dropped.
        /// </summary>
        private static FileLogger m_logger;

        private delegate void StatusDelegate(string errorMsg);

        /// <summary>
        /// Assigned by MainWindow's constructor. Every status update checks it for null and is
        /// skipped while it is unset.
        /// </summary>
        public Dispatcher dispatcher;
        public string LogFileName;

        /// <summary>
        /// Collects the messages of Win32Exceptions thrown by failed kills, separated by newlines.
        /// It is shown only if an ApplianceMgr process is still alive on the second check.
        /// </summary>
        private string exceptionMessage;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // UpdateImpl runs on a thread-pool thread, so its sleeps and file work never block the
            // UI thread. It touches the window only through dispatcher.Invoke.
            Task.Factory.StartNew(() => UpdateImpl());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        private void UpdateImpl()
        {
            Thread.Sleep(5000);
            // GetProcessesByName takes the process name without ".exe", so this matches processes
            // started from APPMGR_EXE.
            Process[] listProcessApplianceMgr = Process.GetProcessesByName("ApplianceMgr");
            if (listProcessApplianceMgr.Count() > 0)
            {
                foreach (Process proc in listProcessApplianceMgr)
                {
                    try
                    {
                        if (!proc.HasExited)
                        {
                            proc.Kill();
                        }
                    }
                    catch (System.ComponentModel.Win32Exception pe)
                    {
                        // Example: two failed kills with messages "A" and "B" leave
                        // exceptionMessage as "A\nB". Exceptions of any other type are ignored.
                        if (!string.IsNullOrEmpty(exceptionMessage))
                            exceptionMessage = exceptionMessage + "\n" + pe.Message;
                        else
                            exceptionMessage = pe.Message;
                    }
                    catch (Exception)
                    {
                        // squelch
                    }
                }

                Thread.Sleep(5000); // wait 5 seconds and check again; else exit

                // Any process still running after the second 5-second wait ends the update. The
                // error is shown without a log because the logger has not been created yet, and
                // returning skips the copy.
                listProcessApplianceMgr = Process.GetProcessesByName("ApplianceMgr");
                foreach (Process proc in listProcessApplianceMgr)
                {
                    if (!proc.HasExited)
                    {
                        string msgErr =
                            "Could not terminate ApplianceMgr.exe.\nPlease reboot your computer and run Appliance Manager again.";
                        if (!string.IsNullOrEmpty(exceptionMessage))
                            msgErr = msgErr + "\n\nProcess kill exception ocurred...\n" + exceptionMessage;

                        if (dispatcher != null)
                            dispatcher.Invoke(new StatusDelegate(SetErrorStateWithoutLog), msgErr);
                        return;
                    }
                }
            }

            // Get the appmgr directory
            string appManagerDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData,
                Environment.SpecialFolderOption.Create);
            // The log lives in this folder. The staged files are found separately under its
            // bin\TEMP subfolder, built on the next lines.
            appManagerDir = Path.Combine(appManagerDir, "Northwind Devices", "Appliance Manager");

            string sourcePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            sourcePath = sourcePath + "\\Northwind Devices\\Appliance Manager\\bin";
            string tempSourcePath = Path.Combine(sourcePath, "TEMP");

            // Set before any call that can show the log button, so ShowLog_Click always gets a
            // path once that button is visible.
            LogFileName = Path.Combine(appManagerDir, "AppMgr.Log");
            // The FileStream opened by FileLogger needs this directory to exist. An exception here
            // escapes UpdateImpl into its task, and no status is shown.
            m_logger = new FileLogger(LogFileName);
            // INFO passes every LogMessage call, because they are all written at INFO. A DEBUG
            // line would be filtered out.
            m_logger.Level = LogLevel.INFO;

            bool success = true;

            // There are three outcomes: the staging folder is missing, the destination is missing,
            // or the copy is tried. Either missing folder counts as a failure without touching any
            // file.
            if (Directory.Exists(tempSourcePath))
            {
                if (Directory.Exists(sourcePath))
                {
                    LogMessage("Copying files from " + tempSourcePath + " to " + sourcePath);
                    try
                    {
                        // For all files copies except SELLELINUpdateApp
                        string[] files = Directory.GetFiles(tempSourcePath);
                        // GetFiles is not recursive, so subfolders of TEMP are not copied. Each
                        // copied file overwrites its namesake in sourcePath.
                        foreach (var filePath in files)
                        {
                            var fileName = Path.GetFileName(filePath);
                            if (!fileName.Equals(SELRATEC_EXE))
                            {
                                var fullDestPath = Path.Combine(sourcePath, fileName);
                                File.Copy(filePath, fullDestPath, true);
                            }
                        }
                        LogMessage("Files copied");
                    }
                    catch (Exception ex)
                    {
                        // The first exception stops the loop, so files copied before it stay
                        // replaced while later ones are untouched.
                        LogMessage("Exception occurred when copying files. Message: " + ex.Message +
                                        " StackTrace: " + ex.StackTrace);
                        success = false;
                    }
                }
                else
                {
                    LogMessage("Destination path " + sourcePath + " does not exist!");
                    success = false;
                }
            }
            else
            {
                LogMessage("Source path " + tempSourcePath + " does not exist!");
                success = false;
            }

            if (!success)
            {
                // The file is closed before the error appears. The log viewer can then open it
                // with StreamReader, whose default share mode would refuse a file still held open
                // for writing.
                m_logger.Dispose();
                if (dispatcher != null)
                    dispatcher.Invoke(new StatusDelegate(SetErrorStateWithLog), "Error updating Appliance Manager.\nCheck log for details...");
            }
            else
            {
                // Success is shown before cleanup and launch, and neither of those steps can
                // change the success indicator afterwards.
                if (dispatcher != null)
                    dispatcher.Invoke(new StatusDelegate(SetSuccessState), "Appliance Manager update complete.");

                // A failed delete is only logged and does not stop the launch. Staged files left
                // behind would be copied again on the next run.
                LogMessage("Deleting " + tempSourcePath + " and its contents");
                try
                {
                    Directory.Delete(tempSourcePath, true);
                    LogMessage("Temporary folder and files deleted");
                }
                catch (Exception ex)
                {
                    LogMessage("Exception occurred when temporary folder and files. Message: " + ex.Message +
                                    " StackTrace: " + ex.StackTrace);
                }

                // Reached only after a fully successful copy. The failure paths leave this process
                // running so the user can read the error.
                LaunchAppMgrExecThenCommitSuicide();
            }
        }

        private void SetSuccessState(string message)
        {
            // These Set* methods touch WPF controls, so they are called only through
            // dispatcher.Invoke. They assume the application's MainWindow is a MainWindow.
            var curApp = (Application.Current as App);
            MainWindow win = curApp.MainWindow as MainWindow;

            win.SetSuccess(message);
        }

        private void SetErrorStateWithLog(string errorMessage)
        {
            var curApp = (Application.Current as App);
            MainWindow win = curApp.MainWindow as MainWindow;

            win.SetErrorWithLog(errorMessage);
        }

        private void SetErrorStateWithoutLog(string errorMessage)
        {
            var curApp = (Application.Current as App);
            MainWindow win = curApp.MainWindow as MainWindow;

            win.SetErrorWithoutLog(errorMessage);
        }

        private void LaunchAppMgrExecThenCommitSuicide()
        {
            // The executable is started from the Program Files (x86) folder, not from the bin
            // folder that received the copied files.
            string sourcePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            sourcePath = sourcePath + "\\Northwind Devices\\Appliance Manager";
            string applianceMgrPath = System.IO.Path.Combine(sourcePath,APPMGR_EXE);

            LogMessage("Launching "+ applianceMgrPath+" and killing "+SELRATEC_EXE+" process.");
            // The log is closed before the launch and the self-kill, and Submit flushes each line,
            // so everything logged so far is on disk. Later LogMessage calls are dropped.
            m_logger.Dispose();
            
            try
            {
                System.Diagnostics.Process.Start(applianceMgrPath);
            }
            catch (System.Exception)
            {
                string errorMessage =
                    "Could not start Appliance Manager.\nExit this app, SELLELIN Update Appliance Manager, then try to start the Appliance Manager manually.\nIf that does not work, please reinstall the Appliance Manager.";
                if (dispatcher != null)
                    dispatcher.Invoke(new StatusDelegate(SetErrorStateWithoutLog), errorMessage);
                // If the start fails, this process is not killed, and the window stays open with
                // the error.
                return;
            }

            try
            {
                Process localProcess = Process.GetCurrentProcess();
                // Kill ends this process at once, so OnExit and anything queued on the dispatcher
                // never run.
                if (localProcess != null)
                    localProcess.Kill();
            }
            catch (Exception)
            {
                string msgErr =
                    "Could not terminate SelraTec.exe.\nPlease reboot your computer and run Appliance Manager again.";
                if (dispatcher != null)
                    dispatcher.Invoke(new StatusDelegate(SetErrorStateWithoutLog), msgErr);
            }
        }

        /// <summary>
        /// Writes at INFO. It is silent before the logger exists and after Dispose, because Submit
        /// skips a closed writer.
        /// </summary>
        private void LogMessage(string msg)
        {
            if (m_logger != null)
                m_logger.Write(LogLevel.INFO, msg);
        }
    }
}
