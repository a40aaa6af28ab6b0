using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.AppliancePluginLibrary;
using System;
using System.Diagnostics;
using System.IO;

namespace SELLELIN.ApplianceManager
{
    public static class UpdateTool
    {
        public static readonly string UPDATEAPPMGR_FILE = "SelraTec.exe";
        /// <summary>
        /// Returns true on no path. On success the current process is killed and the call never
        /// returns, so false always means failure and errMsg says why.
        /// </summary>
        public static bool LaunchSelraTecExecThenCommitSuicide(string binUpdateAppMgrFile, out string errMsg)
        {
            errMsg = string.Empty;
            //
            // Wait for any pending update mgr processes
            //
            Process[] pList = Process.GetProcessesByName("SelraTec");
            // If any updater process is still running after 15 seconds, or exits within that wait,
            // the method gives up. The new updater is started only when every found process had
            // already exited.
            foreach (Process p in pList)
            {
                try
                {
                    if (!p.HasExited)
                    {
                        p.WaitForExit(15000);// block wait up to 15 seconds
                        if (!p.HasExited)
                        {
                            LogMessage(LogLevel.ERROR, "Timeout expired waiting for SelraTec process to die.", null);
                        }
                        // return exit code back to AppMgr to handle the exit quick
                        errMsg = "Update Appliance Manager UI failed.";
                        return false;
                    }
                }
                catch (System.ComponentModel.Win32Exception winEx)
                {
                    LogMessage(LogLevel.ERROR, "Win32Exception occurred while trying to kill SelraTec process.", winEx);
                }
                catch (Exception ex)
                {
                    LogMessage(LogLevel.ERROR, "Exception occurred while waiting for exit of SelraTec process.", ex);
                }
            }
            // The log file is released before the updater starts, so that process can use it;
            // nothing after this point writes to the log.
            ServicesContainer.Log.Dispose(); // release log file
            try
            {// start it back up
                Process.Start(binUpdateAppMgrFile);
            }
            catch (Exception)
            {
                errMsg = "Update Appliance Manager UI failed; exception occurred when trying to start the SelraTec process.";
                return false;
            }
            // The current process is ended on purpose so the updater can replace its files; the
            // final return is reached only if Kill throws or does not end it.
            try // commit suicide
            {
                Process p2 = Process.GetCurrentProcess();
                if (p2 != null)
                    p2.Kill();
            }
            catch (Exception)
            {
            }
            errMsg = "Update Appliance Manager UI failed.";
            return false;
        }

        /// <summary>
        /// A TEMP folder that holds files means an update is under way, so control passes to the
        /// updater. An empty TEMP folder is deleted; errors are logged and startup goes on.
        /// </summary>
        public static void CheckForUpdateInProgress()
        {
            Environment.SpecialFolder folder = Environment.SpecialFolder.CommonApplicationData;
            String strPath = Environment.GetFolderPath(folder);
            // The bin folder sits under the common application data folder; the updater executable
            // is looked for there and not next to this program.
            strPath = strPath + @"\Northwind Devices\Appliance Manager\bin";
            string strTempPath = strPath + @"\TEMP";
            string strFile = Path.Combine(strPath, UpdateTool.UPDATEAPPMGR_FILE);
            if (Directory.Exists(strTempPath))
            {
                try
                {
                    if (Directory.GetFiles(strTempPath).Length > 0)
                    {// An update is in progress, switch to update UI
                        string errMsg;
                        UpdateTool.LaunchSelraTecExecThenCommitSuicide(strFile, out errMsg);
                        return;
                    }
                    else
                    {// found current TEMP folder with no files and may 
                        // have been stranded for quite a while so remove it to free resources (space)
                        // if there are problems deleting it thats ok (log if u must)
                        try
                        {
                            Directory.Delete(strTempPath, true); // delete any files found off of that directory
                        }
                        catch (Exception ex)
                        {
                            LogMessage(LogLevel.ERROR, "Exception occurred while trying to delete TEMP folder.", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage(LogLevel.ERROR, "Exception occurred while trying to get files length in TEMP folder.", ex);
                }
            }
        }
        private static void LogMessage(LogLevel logLevel, string msg, Exception ex)
        {
            ServicesContainer.Log.Write(logLevel, msg);
            if (ex != null)
            {
                ServicesContainer.Log.Post(logLevel, ex);
            }
        }
    }
}
