/*
 * Applies one verified configuration XML file to every module listed in a CSV, through a WPF
 * window. Its buttons are enabled one after another: pick and verify the config file, then pick
 * and parse the CSV, then start the run on a background thread. For each row the worker connects,
 * logs in, reads system limits and, when the module accepts configuration updates, halts it and
 * starts a callback chain: delete the old file, upload the new one, send a halt-and-reconfigure
 * composite, then delete the uploaded copy. The worker polls m_bUpdateComplete, which the chain's
 * ending callbacks set, so modules are updated one at a time. Results collect in m_dict keyed by
 * address and are printed as a summary when the run ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Util;
using LogViewerLib;
using SELLELIN;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using Util = SELLELIN.valreNo.EditModel.Util;

namespace MassUpdateTool
{
    public partial class MassUpdateWindow : Window
    {
        #region Private Members

        /// <summary>
        /// Every WriteLoggerViewerEntry call writes here as well as to the on-screen viewer, so the
        /// file log and the viewer carry the same lines.
        /// </summary>
        private static readonly ILog MassUpdateLog = LogManager.GetLogger("MassUpdateLog");
        /// <summary>
        /// Handshake between the worker loop and the asynchronous restore chain: the worker clears
        /// it before PerformUpdate and spins until a callback that ends the chain sets it.
        /// </summary>
        private bool m_bUpdateComplete;
        /// <summary>
        /// Holds the one synchronous command awaiting a reply. It is non-null only between the send
        /// and the end of the wait in SendCommand, which rejects a second command while it is set.
        /// </summary>
        private CommandContext _cmdInProgress;

        /// <summary>
        /// Resolved against the executable's startup folder, so the key file must sit beside the
        /// program.
        /// </summary>
        private static readonly string SellelinKeyFile = System.Windows.Forms.Application.StartupPath + "\\sellelin.dat";
        /// <summary>
        /// Loaded in the constructor; a failed load only shows a message box and startup continues
        /// with null.
        /// </summary>
        private RSACryptoServiceProvider _moduleKey;
        private RSACryptoServiceProvider _sellelinKey;
        /// <summary>
        /// Path of the verified configuration file; set only after GetConfigFileButton_Click passes
        /// every check, and cleared by ClearLogButton_Click.
        /// </summary>
        private string m_cfgFile;	// CFG file name
        private string m_ipAddressesFile;
        /// <summary>
        /// Four parallel column lists from the CSV: index 0 addresses, 1 versions, 2 users, 3
        /// passwords. One row index selects the same row in all four.
        /// </summary>
        private List<List<string>> m_lists;
        /// <summary>
        /// Per-address results of the current run. Because it is keyed by address, a duplicate
        /// address in the CSV keeps only the first result recorded for it.
        /// </summary>
        private Dictionary<string, UpdateDescriptor> m_dict;
        private SslNetCommClient m_client;
        /// <summary>
        /// Accepts whole days from 1 to 365; returns an empty string on success and an error
        /// message otherwise.
        /// </summary>
        private readonly InputBoxValidation _validation;
        private Thread threadPMU;
        /// <summary>
        /// Counted only in RestoreConfigFinished on a successful reconfigure; the summary derives
        /// the failure count from it.
        /// </summary>
        private int m_massUpdateSuccessCntr;
        /// <summary>
        /// The address and descriptor being processed, shared by the worker loop and the callbacks,
        /// which record their outcome through AddDictEntry.
        /// </summary>
        private string m_currIPAddress;
        private UpdateDescriptor m_currUpdateDesc;

        private static readonly string ModuleKeyFile = System.Windows.Forms.Application.StartupPath + "\\module.dat";

        /// <summary>
        /// Pairs a response slot with an event: a completion callback fills Resp, then sets the
        /// event so the blocked thread can read it.
        /// </summary>
        private class CommandContext
        {
            public CommandResponse Resp;
            public readonly ManualResetEvent CompleteEvent = new ManualResetEvent(false);
        }


        #endregion


        #region Constructor

        /// <summary>
        /// Builds the window, configures logging, hooks unhandled exceptions and loads both keys.
        /// Only the config-file button is left enabled.
        /// </summary>
        public MassUpdateWindow()
        {
            // log data associated with this mass configuration tool
            m_dict = new Dictionary<string, UpdateDescriptor>();
            // Examples: "" returns the empty-value message; "0" and "366" fail the range test;
            // "abc" fails TryParse and gets the same message; "30" returns "" and passes.
            _validation = new InputBoxValidation(delegate(string val)
            {
                if (val == "") return "Value cannot be empty.";
                String msg = "Specified value is not valid. It must be in the range 1 <= integer # of days <= 365.";
                int minTimeValue;
                if (int.TryParse(val, out minTimeValue))
                {
                    if (minTimeValue < 1 || 365 < minTimeValue)
                        return msg;
                }
                else
                {
                    return msg;
                }
                return ""; // pass
            });

            // The window cannot run without its controls, so a failure shows each exception in the
            // inner chain in its own box and then exits with code -1.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                while (e != null)
                {
                    MessageBox.Show("Exception: " + e.GetType().Name + " " + e.StackTrace);
                    e = e.InnerException;
                }
                Environment.Exit(-1);
            }
            // Logging is configured after the components exist, from
            // MassUpdate\MassUpdateLogConfig.xml under the base user folder; if that file cannot
            // be applied, the repository reports itself as not configured.
            XmlConfigurator.Configure(new System.IO.FileInfo(MassUpdateUtils.GetBaseUserFolder() + "MassUpdate\\MassUpdateLogConfig.xml"));
            Thread.GetDomain().UnhandledException += Application_UnhandledException;

            // When configuration failed, each stored configuration message is cast to LogLog;
            // nothing further is done with them.
            ILoggerRepository f = LogManager.GetRepository();
            if (!f.Configured)
            {
                foreach (object x in f.ConfigurationMessages)
                {
                    LogLog log = (LogLog)x;
                }
            }

            // A null key is reported to the user but does not stop startup.
            _sellelinKey = Util.LoadKey(SellelinKeyFile);
            if (_sellelinKey == null)
            {
                MessageBox.Show("Error loading sellelin key");
            }

            _moduleKey = Util.LoadKey(ModuleKeyFile);

            if (_moduleKey == null)
            {
                MessageBox.Show("Error loading module key");
            }

            // The assembly version goes into the title, which the startup banner below also logs.
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            Title = $"Mass Update Tool v {v}";

            if (MassUpdateLog.IsInfoEnabled)
            {
                MassUpdateLog.Info("******************************************************");
                MassUpdateLog.Info("**      Starting up " + Title + "      **");
                MassUpdateLog.Info("******************************************************");
            }
            // Initial button state: each later button is enabled only by the success of the step
            // before it.
            getConfigFileButton.IsEnabled = true;
            getIPAddressesFileButton.IsEnabled = false;
            performMassUpdateButton.IsEnabled = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registered on the AppDomain. When the thrown object is an Exception it is logged with
        /// its stack; otherwise the raw event args object is logged at Fatal.
        /// </summary>
        public static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                MassUpdateLog.Fatal("Application unhandled exception occurred", ex);
            }
            else
            {
                MassUpdateLog.Fatal("Application unhandled exception occurred");
                MassUpdateLog.Fatal(e);
            }
        }
        
        /// <summary>
        /// Completion callback for SendCommand. The context passed back by the client must be a
        /// CommandContext, or the cast throws; setting the event releases the thread waiting in
        /// SendCommand.
        /// </summary>
        public void CommandComplete(CommandResponse resp, object contextObj)
        {
            CommandContext ctx = (CommandContext)contextObj;
            ctx.Resp = resp;
            ctx.CompleteEvent.Set();
        }

        /// <summary>
        /// While a synchronous command is pending, an unsolicited reply for an
        /// InstallLicenseCommand completes it with a synthesized Success response that carries the
        /// unsolicited command's id. Other unsolicited replies are ignored.
        /// </summary>
        public void UnsolicitedCallback(CommandResponse resp, object contextObj)
        {
            CommandContext ctx = (CommandContext)contextObj;
            UnsolicitedCommandResponse ucr = resp as UnsolicitedCommandResponse;
            if (_cmdInProgress != null && ucr.Cmd is InstallLicenseCommand)
            {
                _cmdInProgress.Resp = new CommandResponse(((UnsolicitedCommandResponse) resp).Cmd.CmdId, CommandResponse.CommandStatus.Success);
                _cmdInProgress.CompleteEvent.Set();
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Turns the client's asynchronous send into a blocking call. It waits up to 15 s; a
        /// timeout leaves Resp null and throws "command failed". A reply with a status other than
        /// expectedStatus throws with that status; for example, a login that does not answer
        /// LoginSuccessful throws "LoginCommand returned status …".
        /// </summary>
        private CommandResponse SendCommand(SslNetCommClient client, Command cmd, CommandResponse.CommandStatus expectedStatus)
        {
            if (_cmdInProgress != null)
            {
                throw new FailedCommandException("Command already in progress");
            }

            _cmdInProgress = new CommandContext();
            client.SendCommandAsync(cmd, _cmdInProgress, CommandComplete);
            _cmdInProgress.CompleteEvent.WaitOne(15000);  // If we are installing a license, give the service 15 seconds to try and connect to the license server
            CommandResponse resp = _cmdInProgress.Resp;
            // Cleared before the checks below, so a thrown failure does not block the next
            // SendCommand call.
            _cmdInProgress = null;

            if (resp == null)
            {
                throw new FailedCommandException(cmd.GetType().Name + " command failed.");
            }
            if (resp.Status != expectedStatus)
            {
                throw new FailedCommandException(cmd.GetType().Name + " returned status " + resp.Status);
            }
            return resp;
        }

        /// <summary>
        /// GetCfgFile returns null when the dialog threw and an empty string when the user
        /// cancelled. Each case is logged differently but shows the same message box. A chosen file
        /// must exist and pass VerifyXMLFile before it is stored.
        /// </summary>
        private void GetConfigFileButton_Click(object sender, RoutedEventArgs ev)
        {
            // tErr is shared by the dialog call and the verifier as an out parameter; each fills
            // it with its own error text.
            string tcfgFileCap = "mass update configuration file", tcfgFile = tcfgFileCap.ToLower(), tErr; 
            string cfgFile = GetCfgFile(out tErr);
            string msg = "You must specify an existing verifiable " + tcfgFile + " in order to perform a mass update.";
            if (string.IsNullOrEmpty(cfgFile))
            {
                if (cfgFile == null)
                {	// Error message, then update message box
                    string tMsg = "There was a problem accessing the " + tcfgFile + ".";
                    if (string.IsNullOrEmpty(tErr))
                        MassUpdateLog.Error(tMsg);
                    else MassUpdateLog.Error(tMsg + " " + tErr);
                }
                else
                    MassUpdateLog.Error("User chose not to select the "  + tcfgFile + ".");
                MassUpdateUtils.ShowMessageBox(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else
            {
                if (!File.Exists(cfgFile))
                {
                    MassUpdateLog.Error($"The selected {tcfgFile}, {cfgFile}, does not exist.");
                    MassUpdateUtils.ShowMessageBox(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else
                {
                    WriteLoggerViewerEntry(eLogType.Info, $"User selected {cfgFile} as the {tcfgFile}.", StringStyleEnum.nl);
                    if (MassUpdateUtils.VerifyXMLFile(cfgFile, out tErr) == false)
                    {
                        MassUpdateLog.Error(cfgFile + " verification failed. IMPORTANT: The " + tcfgFile + " MUST NOT be modified manually!");
                        // The verifier's own error text is shown to the user, not the generic
                        // message.
                        MassUpdateUtils.ShowMessageBox(tErr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    WriteLoggerViewerEntry(eLogType.Info, cfgFile + " verification successful.", StringStyleEnum.modname);
                }
                // Stored only after existence and verification succeed, so
                // PerformMassUpdateButton_Click never sees an unverified path.
                m_cfgFile = cfgFile;
                getIPAddressesFileButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the chosen path, empty on cancel, or null with exMsg set when the dialog throws.
        /// The initial folder is created first if needed; CheckFileExists is off because the caller
        /// checks existence itself.
        /// </summary>
        private string GetCfgFile(out string exMsg)
        {
            MassUpdateUtils.FileDlgProperties fdp = new MassUpdateUtils.FileDlgProperties();
            fdp.CheckFileExists = false;
            fdp.InitialDirectory = MassUpdateUtils.GetBaseUserFolder() + "MassUpdate\\";
            if (!Directory.Exists(fdp.InitialDirectory))
            {
                Directory.CreateDirectory(fdp.InitialDirectory);
            }
            fdp.Filter = "Mass Configuration Files(*.xml)|*.xml";
            fdp.DefaultExt = "*.xml";
            fdp.Title = "Select Mass Configuration File";
            exMsg = "";
            string ret;

            try
            {
                ret = MassUpdateUtils.ShowOpenFileDialog(fdp);
            }
            catch (Exception ex)
            {
                exMsg = ex.Message;
                return null; 
            }
            return ret;
        }

        
        /// <summary>
        /// The run button is enabled only when the CSV parsed into lists; a null result leaves it
        /// as it was.
        /// </summary>
        private void GetIPAddressesFileButton_Click(object sender, RoutedEventArgs ev)
        {
            m_lists = GetIPAddresses();
            if (m_lists == null) return;
            performMassUpdateButton.IsEnabled = true;  // if IPAddresses.csv validated succefully, then...
        }

        /// <summary>
        /// Same selection pattern as the config file: pick, check existence, validate with
        /// ValidateCSVFile, then parse. The first line is treated as a header and skipped. Each
        /// later line is split on commas and its first four fields fill the four column lists; a
        /// row "a,b,c,d" adds a to the addresses, b to versions, c to users and d to passwords.
        /// Fields past the fourth are ignored.
        /// </summary>
        private List<List<string>> GetIPAddresses()
        {
            string tIpCap = "mass update IP address .CSV file", tIp = tIpCap.ToLower(), tErr;
            // Stored in the field even when the selection later fails; m_lists stays the gate for
            // the run.
            m_ipAddressesFile = GetIPAddressFile(out tErr);
            string msg = "You must specify a valid existing " + tIp + " in order to perform a mass update.";
            if (string.IsNullOrEmpty(m_ipAddressesFile))
            {
                if (m_ipAddressesFile == null)
                {	// Error message, then update message box
                    string tMsg = "There was a problem accessing the " + tIp + ".";
                    if (string.IsNullOrEmpty(tErr))
                        MassUpdateLog.Error(tMsg);
                    else MassUpdateLog.Error(tMsg + " " + tErr);
                }
                else
                    MassUpdateLog.Error("User chose not to select the "  + tIp + ".");
                MassUpdateUtils.ShowMessageBox(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            else
            {
                if (!File.Exists(m_ipAddressesFile))
                {
                    MassUpdateLog.Error($"The selected {tIp}, {m_ipAddressesFile}, does not exist.");
                    MassUpdateUtils.ShowMessageBox(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                else
                {
                    WriteLoggerViewerEntry(eLogType.Info, $"User selected {m_ipAddressesFile} as the {tIp}.", StringStyleEnum.nl);
                    List<List<string>> ret = new List<List<string>>();
                    if (MassUpdateUtils.ValidateCSVFile(m_ipAddressesFile, out tErr) == false)
                    {
                        MassUpdateLog.Error(m_ipAddressesFile + " validation failed. " + tErr);
                        MassUpdateUtils.ShowMessageBox(tErr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return null;
                    }
                    WriteLoggerViewerEntry(eLogType.Info, m_ipAddressesFile + " validation successful.", StringStyleEnum.modname);
                    try
                    {
                        // A row with fewer than four fields raises an index exception, which the
                        // catch below turns into an error message and a null result.
                        using (StreamReader sr = new StreamReader(m_ipAddressesFile))
                        {
                            List<string> ip = new List<string>();
                            List<string> ver = new List<string>();
                            List<string> usr = new List<string>();
                            List<string> psw = new List<string>();
                            // Starts at -1 so the first increment gives the header line index 0,
                            // which is skipped.
                            int numLine = -1;
                            while (!sr.EndOfStream)
                            {
                                string[] splits = sr.ReadLine().Split(',');
                                ++numLine;
                                if (numLine == 0) continue;
                                ip.Add(splits[0]);
                                ver.Add(splits[1]);
                                usr.Add(splits[2]);
                                psw.Add(splits[3]);
                            }
                            // The order of the lists is fixed: 0 IP, 1 version, 2 user, 3
                            // password. PerformMassUpdate reads index 0 as the addresses, 2 and 3
                            // as the login.
                            ret.Add(ip);
                            ret.Add(ver);
                            ret.Add(usr);
                            ret.Add(psw);
                        }
                    }
                    catch (Exception ex)
                    {
                        tErr = "Exception occurred while list(s) were being built from " + m_ipAddressesFile + ". " + ex.Message;
                        WriteLoggerViewerEntry(eLogType.Error, tErr, StringStyleEnum.ex);
                        MassUpdateUtils.ShowMessageBox(tErr, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Same as GetCfgFile, but opens in the folder named by sMassUpdateFolder and filters for
        /// CSV files.
        /// </summary>
        private string GetIPAddressFile(out string exMsg)
        {
            MassUpdateUtils.FileDlgProperties fdp = new MassUpdateUtils.FileDlgProperties();
            fdp.CheckFileExists = false;
            fdp.InitialDirectory = MassUpdateUtils.GetBaseUserFolder() + MassUpdateUtils.sMassUpdateFolder;
            if (!Directory.Exists(fdp.InitialDirectory))
            {
                Directory.CreateDirectory(fdp.InitialDirectory);
            }
            fdp.Filter = "Mass Configuration IP Address Files(*.csv)|*.csv";
            fdp.DefaultExt = "*.csv";
            fdp.Title = "Select IP Address CSV File";
            exMsg = "";
            string ret;

            try
            {
                ret = MassUpdateUtils.ShowOpenFileDialog(fdp);
            }
            catch (Exception ex)
            {
                exMsg = ex.Message;
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Logs to log4net at the matching level and writes the same text to the viewer, prefixed
        /// with the level name and a tab. Every call then sleeps 500 ms, so a run of 40 log lines
        /// spends at least 20 s in these pauses. An unmatched type only sleeps.
        /// </summary>
        private void WriteLoggerViewerEntry(eLogType type, string msg, StringStyleEnum style = StringStyleEnum.nl)
        {
            switch (type)
            {
                case eLogType.Debug:
                    MassUpdateLog.Debug(msg);
                    MassUpdateProgressLogViewer.WriteLine("DEBUG\t" + msg, style);
                    break;
                case eLogType.Info:
                    MassUpdateLog.Info(msg);
                    MassUpdateProgressLogViewer.WriteLine("INFO\t" + msg, style);
                    break;
                case eLogType.Warn:
                    MassUpdateLog.Warn(msg);
                    MassUpdateProgressLogViewer.WriteLine("WARN\t" + msg, style);
                    break;
                case eLogType.Error:
                    MassUpdateLog.Error(msg);
                    MassUpdateProgressLogViewer.WriteLine("ERROR\t" + msg, style);
                    break;
                case eLogType.Fatal:
                    MassUpdateLog.Fatal(msg);
                    MassUpdateProgressLogViewer.WriteLine("FATAL\t" + msg, style);
                    break;
            }
            Thread.Sleep(500);
        }

        /// <summary>
        /// The Description attributes repeat the member names.
        /// </summary>
        public enum eLogType
        {
            [Description("Debug")]
            Debug,
            [Description("Info")]
            Info,
            [Description("Warn")]
            Warn,
            [Description("Error")]
            Error,
            [Description("Fatal")]
            Fatal
        }

        /// <summary>
        /// Asks for confirmation with No as the default. It checks that both inputs are present,
        /// then starts the worker and disables all three buttons; ClearLogButton_Click restores
        /// them once the worker has ended.
        /// </summary>
        private void PerformMassUpdateButton_Click(object sender, RoutedEventArgs evargs)
        {
            string txt = "Depending on the quantity of modules being mass updated, this process may take a relatively long time.\n" +
                    "Are you sure you would like to perform the mass update?";
            MessageBoxResult retval = MassUpdateUtils.ShowMessageBox(txt, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (retval == MessageBoxResult.No) return;
            if (string.IsNullOrEmpty(m_cfgFile))
            {
                txt = "The configuration file for the mass update has not been specified. " +
                      "Specify a verifiable configuration file, then try again.";
                WriteLoggerViewerEntry(eLogType.Error, txt, StringStyleEnum.error);
                MassUpdateUtils.ShowMessageBox(txt, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                MassUpdateLog.Info("User acknowledged the configuration file problem.");
                return;
            }
            if (m_lists == null || m_lists.Count <= 0)
            {
                txt = "The IP address list for the mass update has not been specified. Specify the IP address, then try again.";
                WriteLoggerViewerEntry(eLogType.Error, txt, StringStyleEnum.error);
                MassUpdateUtils.ShowMessageBox(txt, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                MassUpdateLog.Info("User acknowledged the IP address list problem.");
                return;
            }
            // The count comes from the address column, which sets the number of iterations in
            // PerformMassUpdate.
            WriteLoggerViewerEntry(eLogType.Info, $"Commencing mass update for {m_lists[0].Count} IP Addresses...", StringStyleEnum.modname);
            threadPMU = new Thread(PerformMassUpdate);
            threadPMU.Start();
            getConfigFileButton.IsEnabled = false;
            getIPAddressesFileButton.IsEnabled = false;
            performMassUpdateButton.IsEnabled = false;
        }

        /// <summary>
        /// Records the current address once. Result is derived from FailureReason: an empty reason
        /// gives "SUCCESS", any text gives "FAILED". A second call for the same address, or a
        /// duplicate address later in the list, leaves the first entry in place.
        /// </summary>
        private void AddDictEntry()
        {

            if (!m_dict.ContainsKey(m_currIPAddress))
            {
                m_currUpdateDesc.Result = string.IsNullOrEmpty(m_currUpdateDesc.FailureReason) ? "SUCCESS" : "FAILED";
                m_dict.Add(m_currIPAddress, m_currUpdateDesc);
            }
        }

        /// <summary>
        /// Runs on threadPMU and handles one CSV row per iteration: validate the address, connect,
        /// log in, read limits and branch on MassUpdateable. Every failure path records a reason
        /// through AddDictEntry before moving on. The summary is printed after the last row.
        /// </summary>
        private void PerformMassUpdate()
        {
            Thread.Sleep(500);
            int numDone = 0;
            // Reset at the start of each run, so results from an earlier run do not mix into this
            // summary.
            m_massUpdateSuccessCntr = 0;
            m_dict.Clear();
            for (int mass = 0; mass < m_lists[0].Count; mass++)
            {
                string ip = m_lists[0][mass];
                m_currIPAddress = ip;
                m_currUpdateDesc = new UpdateDescriptor("", "");
                ++numDone;
                // The suffix is dropped for the last row; with three rows, numDone reaches 3 on
                // the third and the message ends without it.
                string tDone = " ... continuing to next address";
                if (numDone == m_lists[0].Count)
                { tDone = ""; }
                // A malformed address is recorded and skipped without any connection attempt.
                if (!Util.ValidateIP(ip))
                {
                    m_currUpdateDesc.FailureReason = "Invalid IP address";
                    WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason + ": " + ip + tDone, StringStyleEnum.error);
                    AddDictEntry();
                    continue;
                }
                // A fresh factory and client are built for each address, with UnsolicitedCallback
                // wired so license installs can complete a pending command.
                ICommandFactory factory = new CommandFactory(new ConfigObjectFactory());
                m_client = new SslNetCommClient(m_currIPAddress, AtmConsts.AtmListenPort, factory, UnsolicitedCallback, null);
                WriteLoggerViewerEntry(eLogType.Info, "Attempting connection to IP address " + m_currIPAddress + "...");
                if (m_client.Connect() == false)
                {
                    m_currUpdateDesc.FailureReason = "Failed to connect";
                    WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason} to {m_currIPAddress}{tDone}; probable disconnected module or bad cipher (TLS)", StringStyleEnum.ex);
                    AddDictEntry();
                    continue;
                }
                WriteLoggerViewerEntry(eLogType.Info, "Connected to IP address " + m_currIPAddress + "...");
                try
                {
                    // The login succeeds only when the device answers LoginSuccessful. Any other
                    // status throws and is recorded through the catch below. A row without a user
                    // logs in with the built-in admin/admin.
                    string user = string.IsNullOrEmpty(m_lists[2][mass]) ? "admin" : m_lists[2][mass];
                    string password = string.IsNullOrEmpty(m_lists[2][mass]) ? "admin" : m_lists[3][mass];
                    CommandResponse res = SendCommand(m_client, new LoginCommand(user, password), CommandResponse.CommandStatus.LoginSuccessful);
                    WriteLoggerViewerEntry(eLogType.Info, "Logged to IP address " + m_currIPAddress + " as " + user + "...");
                    // A reply that is a GetSystemLimitsResponse replaces the shared static
                    // SystemLimits.Instance; any other reply type leaves a default instance. Every
                    // address overwrites it, so it reflects only the module being processed.
                    res = SendCommand(m_client, new GetSystemLimitsCommand(), CommandResponse.CommandStatus.GotSystemLimits);
                    WriteLoggerViewerEntry(eLogType.Info, "Retrieved system limits from IP address " + m_currIPAddress + "...");
                    GetSystemLimitsResponse gslResp = res as GetSystemLimitsResponse;
                    if (gslResp != null)
                    {
                        SystemLimits sl = gslResp.SystemLimits;
                        if (res.Status == CommandResponse.CommandStatus.GotSystemLimits)
                        {
                            SystemLimits.Instance = sl;
                        }
                    }
                    else
                    {
                        SystemLimits.Instance = new SystemLimits();
                    }
                    // Only the Configuration value starts an update; every other value records a
                    // failure for this address and moves on.
                    switch (SystemLimits.Instance.MassUpdateable)
                    {
                        case (int)Util.eMassUpdate.NO:
                            m_currUpdateDesc.FailureReason = "Module does not support mass updates";
                            WriteLoggerViewerEntry(eLogType.Warn, m_currUpdateDesc.FailureReason + ": " + ip, StringStyleEnum.error);
                            AddDictEntry();
                            break;
                        case (int)Util.eMassUpdate.Configuration:
                            // The device must be stopped (Halted) before the delete, upload and
                            // reconfigure chain starts.
                            res = SendCommand(m_client, new SetModeCommand(Mode.Halted), CommandResponse.CommandStatus.Success);
                            // Cleared before starting the chain. PerformUpdate returns as soon as
                            // the first delete is sent, and the loop below polls every 250 ms
                            // until a callback sets the flag.
                            m_bUpdateComplete = false;
                            PerformUpdate(Util.eMassUpdate.Configuration.ToString());
                            while (m_bUpdateComplete == false)
                            {
                                Thread.Sleep(250);
                            }
                            break;
                        case (int)Util.eMassUpdate.License:
                            m_currUpdateDesc.FailureReason = "Module does not support mass updates of License";
                            WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason}.", StringStyleEnum.ex);
                            AddDictEntry();
                            break;
                        case (int)Util.eMassUpdate.tManage:
                            m_currUpdateDesc.FailureReason = "Module does not support mass updates of tManage application";
                            WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason}.", StringStyleEnum.ex);
                            AddDictEntry();
                            break;
                        default:
                            m_currUpdateDesc.FailureReason = "Unknown mass update specifier";
                            WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason}.", StringStyleEnum.ex);
                            AddDictEntry();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    m_currUpdateDesc.FailureReason = "Exception occurred when performing the update on the module";
                    WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason}: {ip}. {ex.Message}", StringStyleEnum.ex);
                    AddDictEntry();
                    continue;
                }
                finally
                {
                    // Runs after success, failure or exception, so each connected module is
                    // disconnected before the next row.
                    m_client?.Disconnect();
                    WriteLoggerViewerEntry(eLogType.Info, "Disconnected from the module at " + m_currIPAddress + ".");
                }
            }
            // One summary line per distinct address in m_dict, followed by totals.
            WriteLoggerViewerEntry(eLogType.Info, "Mass Update Summary...", StringStyleEnum.modname);
            foreach (var val in m_dict)
            {
                string ipa = val.Key;
                UpdateDescriptor ud = val.Value;
                WriteLoggerViewerEntry(eLogType.Info, $"{ipa}\t{ud.Result}\t{ud.FailureReason}");
            }
            // Failures are derived as rows minus successes; with 5 rows and 3 successes this
            // prints "Success: 3; Fail: 2".
            WriteLoggerViewerEntry(eLogType.Info, $"Success: {m_massUpdateSuccessCntr}; Fail: {m_lists[0].Count - m_massUpdateSuccessCntr}", StringStyleEnum.modname);
            WriteLoggerViewerEntry(eLogType.Info, "C'est fini !!!", StringStyleEnum.modname);
        }

        /// <summary>
        /// Result stays empty until AddDictEntry fills it. An empty FailureReason at that moment
        /// marks the address as a success.
        /// </summary>
        private class UpdateDescriptor
        {
            public string Result;
            public string FailureReason;
            public UpdateDescriptor(string result, string failureReason)
            {
                Result = result;
                FailureReason = failureReason;
            }
        }

        /// <summary>
        /// Logs the step and starts the asynchronous chain; it returns right away and the rest runs
        /// in callbacks.
        /// </summary>
        private void PerformUpdate(string updateType)
        {
            WriteLoggerViewerEntry(eLogType.Info, $"Performing {updateType} update on the module at {m_currIPAddress}...");
            DoRestoreConfig();
        }


        /// <summary>
        /// Deletes the file with the config's bare name from the device. The full local path
        /// travels as the callback context so PrepareToRestoreConfigFinished can upload it.
        /// </summary>
        private void DoRestoreConfig()
        {
            string strippedName = StringUtility.GetFileNameFromPath(m_cfgFile);
            WriteLoggerViewerEntry(eLogType.Info, $"Deleting {strippedName} from the module at {m_currIPAddress}...");
            m_client.SendCommandAsync(new DeleteFileCommand(strippedName), m_cfgFile, PrepareToRestoreConfigFinished);
        }

        /// <summary>
        /// Second link of the chain. A Success reply to the delete starts the upload. A composite
        /// reply is reported as either a lock failure or the status of its last entry; any other
        /// reply is reported as a device exception. Each failure path sets m_bUpdateComplete to
        /// release the worker.
        /// </summary>
        private void PrepareToRestoreConfigFinished(CommandResponse resp, object contextObj)
        {
            string filename = contextObj as string;
            string strippedName = StringUtility.GetFileNameFromPath(filename);

            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                UploadFileHandler uploadFileHandler = new UploadFileHandler(m_client);
                try
                {
                    WriteLoggerViewerEntry(eLogType.Info, "Sending " + strippedName + " to the module...");
                    // UploadConfigBackupFinished reads its context as the file's bare name, which
                    // the reconfigure command and the final delete both use.
                    uploadFileHandler.UploadFileAsync(filename, UploadConfigBackupFinished, null, strippedName);
                }
                catch (Exception e)
                {
                    // A synchronous exception while starting the upload ends the chain here, since
                    // no completion callback will follow.
                    m_currUpdateDesc.FailureReason = "Exception occurred while sending " + strippedName + " to the appliance";
                    WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason + ".\n" + e.Message, StringStyleEnum.ex);
                    AddDictEntry();
                    m_bUpdateComplete = true;
                }
            }
            else if (resp is CompositeCommandResponse ccResp)
            {
                // A composite response whose first entry reports LockFailed is treated as the
                // device being locked. Otherwise the last entry's status is logged.
                if (ccResp.Responses[0].Status == CommandResponse.CommandStatus.LockFailed)
                {
                    m_currUpdateDesc.FailureReason = "Restore config is locked by another user";
                    WriteLoggerViewerEntry(eLogType.Error, $"{m_currUpdateDesc.FailureReason}.", StringStyleEnum.error);
                    AddDictEntry();
                }
                else
                {
                    string msg = "Restore config failed in preparation";
                    m_currUpdateDesc.FailureReason = msg;
                    msg += ". Failure response = " + ccResp.Responses[ccResp.Responses.Count - 1].Status;
                    WriteLoggerViewerEntry(eLogType.Error, msg, StringStyleEnum.error);
                    AddDictEntry();
                }
                m_bUpdateComplete = true;
            }
            else
            {
                m_currUpdateDesc.FailureReason = "The appliance has thrown an exception. See the system log for more details.";
                WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason, StringStyleEnum.error);
                AddDictEntry();
                m_bUpdateComplete = true;
            }
        }

        /// <summary>
        /// Third link: runs when the upload finishes and sends the halt-and-reconfigure composite.
        /// The context is passed on so RestoreConfigFinished can delete the uploaded file by the
        /// same name.
        /// </summary>
        private void UploadConfigBackupFinished(object contextObj)
        {

            string strippedName = contextObj as string;
            // The stop (Halted) is set again inside the same composite, ahead of the reconfigure,
            // so both run as one request.
            CompositeCommand cmd = new CompositeCommand();

            SetModeCommand smc = new SetModeCommand(Mode.Halted);
            cmd.AddCommand(smc);

            ClearSFQCmdsVisitor cv = new ClearSFQCmdsVisitor(cmd);

            ReconfigureCommand rc = new ReconfigureCommand(strippedName);
            cmd.AddCommand(rc);

            WriteLoggerViewerEntry(eLogType.Info, "Sending the reconfigure comand to the module...");
            m_client.SendCommandAsync(cmd, contextObj, RestoreConfigFinished);
        }



        /// <summary>
        /// Fire-and-forget: with no context and no callback, the outcome of this delete is never
        /// observed.
        /// </summary>
        public void SendDeleteFileCommand(string filename)
        {
            DeleteFileCommand cmd = new DeleteFileCommand(filename);
            m_client.SendCommandAsync(cmd, null, null);
        }


        /// <summary>
        /// Final callback step. The uploaded file is deleted from the device first,
        /// fire-and-forget, whether or not the reconfigure succeeded. A null resp is a failure.
        /// </summary>
        private void RestoreConfigFinished(CommandResponse resp, object contextObj)
        {
            string filename = contextObj as string;
            SendDeleteFileCommand(filename);
            // The counter and the cleared reason make AddDictEntry record this address as SUCCESS.
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                try
                {
                    m_massUpdateSuccessCntr++;
                    m_currUpdateDesc.FailureReason = "";
                    WriteLoggerViewerEntry(eLogType.Info, "The transaction configuration was successfully restored!!!", StringStyleEnum.modname);
                }
                catch (Exception e)
                {
                    m_currUpdateDesc.FailureReason = "Exception occurred while loading configuration";
                    WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason + ". " + e.Message, StringStyleEnum.ex);
                }
                AddDictEntry();
            }
            else
            {
                // Entry 0 is the halt and the last entry is the reconfigure, matching the order
                // built in UploadConfigBackupFinished, so each check names the step that failed.
                if (resp is CompositeCommandResponse ccResp)
                {
                    if (ccResp.Responses[0].Status != CommandResponse.CommandStatus.Success)
                    {
                        m_currUpdateDesc.FailureReason = "Failed to stop appliance";
                        WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason + ". Failure response = " + ccResp.Responses[0].FailureReason, StringStyleEnum.error);
                        AddDictEntry();
                    }
                    else if (ccResp.Responses[ccResp.Responses.Count - 1].Status != CommandResponse.CommandStatus.Success)
                    {
                        string msg = "Restore configuration failed";
                        m_currUpdateDesc.FailureReason = msg;
                        msg += ". Failure response = " + ccResp.Responses[ccResp.Responses.Count - 1].FailureReason;
                        WriteLoggerViewerEntry(eLogType.Error, msg, StringStyleEnum.error);
                        AddDictEntry();
                    }
                    
                }
                else
                {
                    m_currUpdateDesc.FailureReason = "The appliance has thrown an exception. See the system log for more details.";
                    WriteLoggerViewerEntry(eLogType.Error, m_currUpdateDesc.FailureReason, StringStyleEnum.ex);
                    AddDictEntry();
                }
            }
            // Set on every path of this last callback so the worker's polling loop moves on to the
            // next address.
            m_bUpdateComplete = true;
        }
        #endregion

        private void ClearLogButton_Click(object sender, RoutedEventArgs evargs)
        {
            // A reset waits for the end of a run: the worker still reads m_lists.
            if (threadPMU != null && threadPMU.IsAlive) return;
            // Clears the viewer first, so the reset notice is the first line of the fresh log. The
            // stored selections are then dropped and the buttons return to their startup state;
            // m_dict is left as is until the next run clears it.
            MassUpdateProgressLogViewer.Clear();
            WriteLoggerViewerEntry(eLogType.Info, "User has reset the Mass Update Tool and cleared the progress log viewer.");
            // be ready for the user's next configuration
            m_cfgFile = null;
            m_ipAddressesFile = null;
            m_lists = null;
            getConfigFileButton.IsEnabled = true;
            getIPAddressesFileButton.IsEnabled = false;
            performMassUpdateButton.IsEnabled = false;
        }

        /// <summary>
        /// Empty handler; scroll changes need no action.
        /// </summary>
        private void MassUpdateProgressLogViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

    }
}
