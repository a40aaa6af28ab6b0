/*
 * Runs network diagnostic commands on an appliance from inside an overlay and shows their output
 * in the Console text box. Init fills the tabs with one view model per command, chosen by the
 * appliance's platform type. Send_Click checks the selected tab's input and sends a
 * DiagnosticCommand; OnSendComplete stores the returned command ID in CmdID and switches the
 * single SendAbort button to Abort. Output then arrives through the appliance's
 * NetworkDiagnosticEvent into UpdateDisplay or, for an HTTP client, by polling
 * GetNetworkDiagnosticsCommand every 300 ms. A finished or aborted command puts the control back
 * in send mode, and closing the overlay aborts a running command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
	/// <summary>
	/// Interaction logic for NetworkDiagnosticsCtrl.xaml
	/// </summary>
	public partial class NetworkDiagnosticsCtrl : UserControl, IOverlayContent
	{
        /// <summary>
        /// SEND means no command is running and the button sends; ABORT means CmdID names a running
        /// command and the button aborts it.
        /// </summary>
        private enum Mode 
        {
            SEND,
            ABORT,
        };

        //------------------------------------------------------------------------
        //                          I n s t a n c e   V a r s
        //------------------------------------------------------------------------
        #region Instance Vars

        private IOverlay m_host;
        private Mode m_mode;
        private IAppliance m_appliance;
        /// <summary>
        /// A single delegate instance used for every add and remove on NetworkDiagnosticEvent.
        /// </summary>
        private EventHandler<RTDiagnosticEventArgs> m_updateDisplay;
        /// <summary>
        /// Holds the most recent one-shot poll timer; each poll reply replaces it with a new one.
        /// </summary>
        private Timer m_timer;
        /// <summary>
        /// Set when the hosting overlay closes and never reset; a poll reply that arrives
        /// afterwards stops the polling.
        /// </summary>
        private bool overlayCLosed;
        #endregion Instance Vars

        //------------------------------------------------------------------------
        //                             P r o p e r t i e s
        //------------------------------------------------------------------------
        #region Properties

        public IOverlay Overlay 
        {
            get
            {
                return m_host;
            }
            // Moves the Closed subscription from the old host to the new one, so only the current
            // overlay runs OnOverlayClosing; assigning null just detaches.
            set
            {
                // Want to manage if we're still opened when it's closed
                if (m_host != null)
                {
                    m_host.Closed -= this.OnOverlayClosing;
                }
                
                m_host = value;

                if (m_host != null)
                {
                    m_host.Closed += this.OnOverlayClosing;
                }
            }

        }

        /// <summary>
        /// ID the appliance returned for the running command, or -1 in send mode; abort requests,
        /// poll requests and UpdateDisplay's filter all use it.
        /// </summary>
        public int CmdID { get; private set; }

        public bool IsSendMode
        {
            get
            {
                return m_mode == Mode.SEND;
            }
        }

        public bool IsAbortMode
        {
            get
            {
                return m_mode == Mode.ABORT;
            }
        }

        #endregion Properties

        //------------------------------------------------------------------------
        //                          C o n s t r u c t o r
        //------------------------------------------------------------------------
        #region Constructor

        private PingCommandInfo pingInfo = new PingCommandInfo();
        private TracertCommandInfo traceInfo = new TracertCommandInfo();
        private PathPingCommandInfo pathInfo = new PathPingCommandInfo();
        private CWBPingCommandInfo cwbPingInfo = new CWBPingCommandInfo();
        private IPConfigCommandInfo ipConfigInfo = new IPConfigCommandInfo();

        public NetworkDiagnosticsCtrl()
        {
            InitializeComponent();

            overlayCLosed = false;
            m_updateDisplay = UpdateDisplay;
            m_mode = Mode.ABORT;
            // GotoSendMode attaches Send_Click to the button; removing Abort_Click, which was
            // never added, does nothing, and m_appliance is still null, so no event is touched.
            GotoSendMode();
        }

        /// <summary>
        /// Must run before Send is clicked, because sending goes through m_appliance; the list
        /// order is the tab order.
        /// </summary>
        public void Init(IAppliance appliance)
        {
            m_appliance = appliance;
            List<DiagnosticInfoViewModel> views = new List<DiagnosticInfoViewModel>();
            views.Add(new PingViewModel());
            views.Add(new TraceRouteViewModel());

            // "Windows 7" adds PathPing and "Linux" adds Route; any other platform gets neither,
            // so a Linux appliance shows four tabs: Ping, trace route, Route, IPConfig.
            if (m_appliance.Description.DeviceInfo.PlatformType == "Windows 7")
            {
                views.Add(new PathPingViewModel());
            }
            else if (m_appliance.Description.DeviceInfo.PlatformType == "Linux")
            {
                //linux only command
                views.Add(new RouteViewModel());
            }

            views.Add(new IPConfigViewModel());

            tab.ItemsSource = views;
        }

        #endregion Constructor

        //-----------------------------------------------------------------
        // Method:    Close_Click
        //
        // Purpose:   Handles a click of the 'Close' button
        //-----------------------------------------------------------------
        void Close_Click(object sender, RoutedEventArgs e)
        {
            if (Overlay != null)
            {
                Overlay.Close(false);
            }
        }

        /// <summary>
        /// Accepts -a, -v and -s in any order and repeated, plus at most one interface, eth0 or
        /// eth1, which must be the final token; matching is exact and case-sensitive.
        /// </summary>
        private bool ValidateIfconfigParameters(string cmdArgs, out string errMsg)
        {
            errMsg = "";

            // The caller has trimmed the text, so splitting on runs of whitespace yields no empty
            // tokens at the ends; for example "-a eth0" becomes two tokens.
            string[] tokens = Regex.Split(cmdArgs, @"\s+");

            // Interface names may not be combined
            if (tokens.Contains("eth0") && tokens.Contains("eth1"))
            {
                errMsg = "Illegal command ... either eth0 or eth1 may be used, but not both.";
                return false;
            }

            // Index of the current token: for "-a eth0", eth0 is at i = 1 and i + 1 equals the
            // length 2, so it passes, while "eth0 -a" fails the order check.
            int i = 0;
            foreach (string s in tokens)
            {
                switch(s)
                {
                    // Valid parameters
                    case "-a":
                    case "-v":
                    case "-s":
                        break;

                    // Valid interface name must be specified last
                    case "eth0":
                        if (i + 1 != tokens.Length)
                        {
                            errMsg = "Illegal parameter order. eth0 must be the last parameter specified.";
                            return false;
                        }
                        break;

                    case "eth1":
                        if (i + 1 != tokens.Length)
                        {
                            errMsg = "Illegal parameter order. eth1 must be the last parameter specified.";
                            return false;
                        }
                        break;

                    default:
                        errMsg = "Illegal parameter: '" + s + "'. Supported parameters are -a, -v, -s, eth0 or eth1";
                        return false;
                }

                i++;
            }

            return true;
        }

        /// <summary>
        /// The presence of "add" or "del" anywhere selects the branch; with neither, the text is
        /// checked as a list command. Matching is case-sensitive, so "ADD" lands in the list branch
        /// and fails there.
        /// </summary>
        private bool ValidateRouteParameters(string cmdArgs, out string errMsg)
        {
            errMsg = "";

            string[] tokens = Regex.Split(cmdArgs, @"\s+");
            
            // cannot add and del in same command
            if (tokens.Contains("add") && tokens.Contains("del"))
            {
                errMsg = "Illegal command ... you may either add or del a route, but not both in the same command.";
                return false;
            }

            // Each flag marks that the keyword just seen takes a value; the next token that no
            // case matches clears the first pending flag in the order shown.
            bool expectAF = false;
            bool expectNetmask = false;
            bool expectGateway = false;
            bool expectMetric = false;
            bool expectDev = false;

            // Inside this branch "-net" and "-host" are mutually exclusive.
            if (tokens.Contains("add"))
            {
                if (tokens.Contains("-net") && tokens.Contains("-host"))
                {
                    errMsg = "Illegal command ... you may use either -net or -host, but not both in the same command.";
                    return false;
                }
                // describe add command: [-v] [-A family] add [-net|-host] target [netmask Nm] [gw Gw] [metric N] [[dev] If]
                foreach (string s in tokens)
                {
                    switch (s)
                    {
                        case "add":
                        case "-v":
                        case "-net":
                        case "-host":
                            break;
                        // parameters not supported           [-e]               [mss Mtu]          [window W]      [irtt I]         [reject]        [mod]           [dyn]           [reinstate]
                        case "mss":
                        case "window":
                        case "irtt":
                        case "reject":
                        case "mod":
                        case "dyn":
                        case "reinstate":
                            // Only these route options are refused; any other unknown word, such
                            // as a target or an interface name, reaches default and is accepted.
                            errMsg = "Illegal parameter: '" + s + "'. Usage: [-v] [-A family] add [-net|-host] target [netmask Nm] [gw Gw] [metric N] [[dev] If]";
                            return false;                        
                            
                        case "-A":
                            expectAF = true;
                            break;
                        case "netmask": 
                            expectNetmask = true; 
                            break;
                        case "gw": 
                            expectGateway = true; 
                            break;
                        case "metric": 
                            expectMetric = true; 
                            break;
                        case "dev": 
                                 expectDev = true; 
                                 break;
                        default:
                             // Example: "add -host h1 gw g1" passes; "h1" arrives with no flag
                             // set, "gw" sets expectGateway, and "g1" clears it.
                             if (expectAF)
                             { 
                                 expectAF = false; 
                             }
                             else if (expectNetmask)
                             { 
                                 expectNetmask = false; 
                             }
                             else if (expectGateway)
                             { 
                                 expectGateway = false; 
                             }
                             else if (expectMetric)
                             { 
                                 expectMetric = false; 
                             }
                             else if (expectDev)
                             { 
                                 expectDev = false; 
                             }
                             break;
                    }
                }
            }
            else if (tokens.Contains("del"))
            {
                // describe del command: [-v] [-A family] del [-net|-host] target [gw Gw] [netmask Nm] [metric N] [[dev] If]
                foreach (string s in tokens)
                {
                    // Apart from the keyword cases, every token reaches default and is accepted
                    // here, including the words the add branch refuses; the switch only tracks
                    // which value is expected next.
                    switch (s)
                    {
                        case "del":
                        case "-v":
                        case "-net":
                        case "-host":
                            break;
                        case "-A": 
                            expectAF = true; 
                            break;
                        case "netmask": 
                            expectNetmask = true; 
                            break;
                        case "gw": 
                            expectGateway = true; 
                            break;
                        case "metric": 
                            expectMetric = true; 
                            break;
                        case "dev": 
                                 expectDev = true; 
                                 break;
                        default:
                            if (expectAF)
                             { 
                                 expectAF = false; 
                             }
                            else if (expectNetmask)
                            { 
                                expectNetmask = false; 
                            }
                            else if (expectGateway)
                            { 
                                expectGateway = false; 
                            }
                            else if (expectMetric)
                            { 
                                expectMetric = false; 
                            }
                            else if (expectDev)
                            { 
                                expectDev = false; 
                            }
                            break;
                    }
                }
            }
            else
            {
                // list command: [-v] [-n] [-e|-ee]
                if (tokens.Contains("-e") && tokens.Contains("-ee"))
                {
                    errMsg = "Illegal parameter usage ... either -e or -ee may be used, but not both.";
                    return false;
                }

                // Each token must be -v, -n, -e or -ee; "-n -e" passes, while "-n x" fails with a
                // message naming 'x'.
                foreach (string s in tokens)
                {                    
                    switch(s)
                    {
                        case "-v":
                        case "-n":
                        case "-e":
                        case "-ee":
                             break;
                        default:
                             errMsg = "Illegal parameter: '" + s + "'. Supported parameters are -v, -n, -e or -ee";
                             return false;
                    }
                }
                
            }

            return true;
        }

        private bool ValidCommandParameters(DiagnosticInfoViewModel info, out string errMsg)
        {
            errMsg = "";

            string cmdArgs = info.Info.GetArgs();

            // Null or empty arguments pass without any checks.
            if (string.IsNullOrEmpty(cmdArgs))
            {
                // no parameters
                return true;
            }

            // trim white space from both ends
            cmdArgs = cmdArgs.Trim();

            // Only "route" and "ipconfig" are checked; other commands pass with any arguments.
            // Arguments of only spaces trim to "", which splits into one empty token and fails in
            // both validators with an empty parameter name.
            switch (info.Info.GetCommand())
            {
                case "route":
                    return ValidateRouteParameters(cmdArgs, out errMsg);
                case "ipconfig":
                    return ValidateIfconfigParameters(cmdArgs, out errMsg);
            }

            return true;
        }

        void Send_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens if no tab is selected or the selected item is not a
            // DiagnosticInfoViewModel.
            DiagnosticInfoViewModel info = tab.SelectedItem as DiagnosticInfoViewModel;
            if (info != null)
            {
                // Field errors from the view model are shown before the argument checks, and
                // either failure stops the send.
                string errMsg = info.Error;

                if (!string.IsNullOrEmpty(errMsg))
                {
                    ServicesContainer.MessageBox.Show(errMsg, "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }

                if (!ValidCommandParameters(info, out errMsg))
                {
                    ServicesContainer.MessageBox.Show(errMsg, "Invalid Parameter", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    return;
                }

                DiagnosticCommand cmd = new DiagnosticCommand(info.Info);
                // Previous output is cleared and the loading indicator shown; the reply goes to
                // OnSendComplete, with this control's Dispatcher passed along.
                Console.Text = "";
                loadingCtrl.IsLoading = true;
                loadingCtrl.ToolTip = "Starting requested diagnostics...";
                m_appliance.Comm.GetCommClient().SendCommandAsync(cmd, null, this.OnSendComplete, this.Dispatcher);                
            }            
        }

        /// <summary>
        /// The loading indicator is cleared for every reply, whether the start succeeded or failed.
        /// </summary>
        private void OnSendComplete(CommandResponse resp, object contextObj)
        {
            loadingCtrl.IsLoading = false;
            loadingCtrl.ToolTip = null;
            IntListResponse intResp = resp as IntListResponse;
            // A start counts only as an IntListResponse with Success status and at least one
            // value; its first value becomes CmdID. Any other reply keeps send mode and shows the
            // error on the loading control.
            if (intResp != null && resp.Status == CommandResponse.CommandStatus.Success && intResp.values.Any())
            {
                loadingCtrl.HasError = false;
                CmdID = intResp.values.First();
                GotoAbortMode();
                // An HTTP client starts polling here at once; other clients get output through
                // NetworkDiagnosticEvent, which GotoAbortMode subscribed just before.
                if(m_appliance.Comm.IsHTTPClient())
                {
                    GetNetworkDiagnosticData(null);
                }
            }
            else
            {
                loadingCtrl.HasError = true;
                loadingCtrl.ErrorMessage = "Failed to start network diagnostics. ";
            }
        }

        /// <summary>
        /// Has the timer-callback shape so it serves both the first direct call with null and each
        /// timer tick; state is ignored.
        /// </summary>
        private void GetNetworkDiagnosticData(object state)
        {
            var cmd = new GetNetworkDiagnosticsCommand(CmdID);
            m_appliance.Comm.GetCommClient().SendCommandAsync(cmd, null, this.OnNetworkDiagnosticDataReceived, this.Dispatcher);
        }

        /// <summary>
        /// A reply that is not a successful NetworkDiagnosticsResponse schedules nothing, so
        /// polling ends there without any message.
        /// </summary>
        private void OnNetworkDiagnosticDataReceived(CommandResponse resp, object contextObj)
        {
            
            NetworkDiagnosticsResponse diagResp = resp as NetworkDiagnosticsResponse;
            if (diagResp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                // This corrects the scenario where the user has already closed the network diagnostics dialog.
                // In this case, we just want to stop the requesting of status for a command that is finished.
                if(overlayCLosed)
                {
                    return;
                }

                // Complete or aborted ends polling and returns to send mode, which resets CmdID to
                // -1.
                if (diagResp.complete || diagResp.aborted)
                {
                    AppendLine("Request completed.");
                    GotoSendMode();                        
                }
                else
                {
                    // A reply carries at most one output line, and one without a line still
                    // reschedules. The timer's due time of 300 with period 0 makes it fire once,
                    // so each reply triggers exactly one further request 300 ms later.
                    if(diagResp.lineReceived)
                    {
                        AppendLine(diagResp.strLine);
                    }
                    // Schedule synchronisation
                    m_timer = new Timer(GetNetworkDiagnosticData, null, 300, 0);
                }
            }
        }

        void Abort_Click(object sender, RoutedEventArgs e)
        {
            // Uses the ID of the running command; the result arrives as an Exited event or a
            // complete/aborted poll reply.
            AbortCommand cmd = new AbortCommand(CmdID);
            loadingCtrl.IsLoading = true;
            loadingCtrl.ToolTip = "Aborting diagnostics...";
            m_appliance.Comm.GetCommClient().SendCommandAsync(cmd, null, this.OnAbortComplete, this.Dispatcher);
        }

        /// <summary>
        /// Success only clears the indicator; the mode stays ABORT until an Exited event or a
        /// complete or aborted poll reply switches back.
        /// </summary>
        private void OnAbortComplete(CommandResponse resp, object contextObj)
        {
            // A null response returns here, leaving the loading indicator as Abort_Click set it.
            if (resp == null)
            {
                return;
            }

            loadingCtrl.IsLoading = false;
            loadingCtrl.ToolTip = null;
            bool success = resp.WasSuccessful();
            loadingCtrl.HasError = !success;
            loadingCtrl.ErrorMessage = success ? null : "Failed to abort network diagnostics. " + resp.FailureReason;
        }

        private void OnOverlayClosing(object sender, EventArgs e)
        {
            //We want to signal the timer used to get diagnostic data to not do anything in order to correct a bug.
            // This prevents an annoying error from putting up a message box when the user hit the ok button on the
            // network diagnostics overlay.
            overlayCLosed = true;
            // Only a running command needs stopping: the event handler is detached so no more
            // output is appended, and an abort is sent for CmdID.
            if(IsAbortMode)
            {
                if (m_appliance != null && m_appliance.UIConfig != null)
                    m_appliance.NetworkDiagnosticEvent -= m_updateDisplay;

                AbortCommand cmd = new AbortCommand(CmdID);
                m_appliance.Comm.GetCommClient().SendCommandAsync(cmd, null, this.OnAbortComplete, this.Dispatcher);
            }
        }

        /// <summary>
        /// Delegates compare by target and method, so removing a new handler for Send_Click
        /// detaches the one added earlier, and the button now aborts instead of sending.
        /// </summary>
        private void GotoAbortMode()
        {
            SendAbort.Click -= new RoutedEventHandler(Send_Click);
            SendAbort.Click += new RoutedEventHandler(Abort_Click);
            SendAbortTxt.Text = "Abort";
            if (m_appliance != null && m_appliance.UIConfig != null)
                m_appliance.NetworkDiagnosticEvent += m_updateDisplay;
            m_mode = Mode.ABORT;
        }

        private void UpdateDisplay(object sender, RTDiagnosticEventArgs args)
        {
            // Events for any other command ID are ignored, so output from another command is not
            // mixed into this console.
            if (args.ID != CmdID)
                return;

            switch (args.EventType)
            {
                case RTDiagnosticEventType.Output:
                    AppendLine(args.EventMessage);
                    break;
                // Exited appends the completion line and returns to send mode, which also detaches
                // this handler.
                case RTDiagnosticEventType.Exited:
                    AppendLine("Request completed.");
                    GotoSendMode();
                    break;
                // Aborted only notes the abort; switching back to send mode waits for the Exited
                // event.
                case RTDiagnosticEventType.Aborted:
                    AppendLine("Aborting request...");
                    break;
            }
        }

        private void AppendLine(string line)
        {
            // Follows new text only if the view was already at the bottom. For example,
            // ViewportHeight 100 plus VerticalOffset 400 reaches ExtentHeight 500, so it scrolls
            // to the end; at offset 200 (300 < 500) the saved position is restored after the text
            // is replaced.
            bool scrollMe = ((Console.ViewportHeight + Console.VerticalOffset) >= Console.ExtentHeight);
            double offset = Console.VerticalOffset;
            StringBuilder b = new StringBuilder(Console.Text);
            b.AppendLine(line);
            Console.Text = b.ToString();
            if (scrollMe)
            {
                Console.ScrollToEnd();
            }
            else
            {
                Console.ScrollToVerticalOffset(offset);
            }
        }

        private void GotoSendMode()
        {
            SendAbort.Click -= new RoutedEventHandler(Abort_Click);
            SendAbort.Click += new RoutedEventHandler(Send_Click);
            SendAbortTxt.Text = "Send";
            loadingCtrl.IsLoading = false;
            if (m_appliance != null && m_appliance.UIConfig != null)
                m_appliance.NetworkDiagnosticEvent -= m_updateDisplay;
            // -1 means no running command, so no ID from the finished command remains for aborts
            // or event filtering.
            CmdID = -1;
            m_mode = Mode.SEND;
        }

        //-----------------------------------------------------------------
        // Method:    ContextHelp_Executed
        //
        // Purpose:   Launch help when F1 is pressed
        //-----------------------------------------------------------------
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.Network_Diagnostics);
        }

        private void Ping_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the text box as soon as it loads; the handler expects its sender
            // to be a TextBox.
            var textbox = sender as TextBox;
            textbox.Focus();
        }


    }
}
