/*
 * Runs one network diagnostic command at a time on the appliance and streams its output into a
 * console text box. One button switches between Send and Abort by swapping its Click handler. A
 * successful send returns a command ID; the control then enters abort mode and subscribes
 * UpdateDisplay to diagnostic events for that ID. A COMPLETE event returns it to send mode,
 * removing the subscription and resetting the ID to -1. When a ViewPane hosts the control, closing
 * the pane while a command is active removes the subscription and sends an abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Comm.DiagnosticCommandInfo;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.valreNoManager.Network_Diagnostics;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using System.Text;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for NetworkDiagnosticsCtrl.xaml
    /// </summary>
    public partial class NetworkDiagnosticsCtrl : UserControl, IPaneContent
    {
        ViewPane m_host;
        public ViewPane Host
        {
            get { return m_host; }
            // Closing is detached from the previous host before it is attached to the new one, so
            // a host that was replaced no longer triggers OnPaneClosing; null is accepted for
            // either.
            set
            {
                if (m_host != null)
                    m_host.Closing -= OnPaneClosing;
                m_host = value;
                if (m_host != null)
                    m_host.Closing += OnPaneClosing;
            }
        }

        /// <summary>
        /// Holds the appliance's ID for the running command, or -1 after GotoSendMode when none is
        /// active.
        /// </summary>
        public int CmdID { get; private set; }

        private enum Mode { SEND, ABORT };
        private Mode m_mode;

        private PingCommandInfo pingInfo = new PingCommandInfo();
        private TracertCommandInfo traceInfo = new TracertCommandInfo();
        private PathPingCommandInfo pathInfo = new PathPingCommandInfo();
        private CWBPingCommandInfo cwbPingInfo = new CWBPingCommandInfo();
        private IPConfigCommandInfo ipConfigInfo = new IPConfigCommandInfo();

        public bool IsSendMode
        {
            get { return m_mode == Mode.SEND; }
        }

        public bool IsAbortMode
        {
            get { return m_mode == Mode.ABORT; }
        }

        public NetworkDiagnosticsCtrl()
        {
            InitializeComponent();

            m_mode = Mode.ABORT;   // Set to abort mode for GotoSendMode to force the switch correctly
            // Removing a handler that was never attached does nothing in C#, so this first call
            // attaches Send_Click exactly once.
            GotoSendMode();

            // Add available ViewModels
            List<DiagnosticInfoViewModel> vmlist = new List<DiagnosticInfoViewModel>()
            {
                new PingViewModel(),
                new TraceRouteViewModel(),
                new PathPingViewModel(),
                new IPConfigViewModel()
            };

            // Add the CWB ping if we are iDB2 licensed
            if (App.LicenseActivation.IsiDB2Licensed(false))
                vmlist.Add(new CWBPingViewModel());

            // Each view model becomes one tab; the selected tab decides which diagnostic
            // Send_Click runs.
            tab.ItemsSource = vmlist;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.Close();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // TextBox_KeyDown reaches this in either mode, so pressing Enter during a running
            // command first removes its listener and resets CmdID to -1 before a new request.
            if (!IsSendMode)
                GotoSendMode();

            DiagnosticInfoViewModel vm = tab.SelectedItem as DiagnosticInfoViewModel;
            if (vm != null)
            {
                // A non-empty Error from the view model blocks the send and is shown as a warning
                // instead.
                string error = vm.Error;
                if (!string.IsNullOrEmpty(error))
                {
                    App.ShowMessageBox(error, "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                DiagnosticCommand cmd = new DiagnosticCommand(vm.Info);
                // Each request starts with an empty console.
                Console.Text = "";

                if (vm is PathPingViewModel)
                    Console.Text = "Requesting a path ping... this may take a minute or more to generate visible output." + Environment.NewLine;

                // OnSendComplete stops this busy indicator whatever the outcome.
                busy.StartBlocking("Starting requested diagnostics...");
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, OnSendComplete, Dispatcher);
            }
        }

        private void OnSendComplete(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
            // The control enters abort mode only on Success with at least one integer value, and
            // the first value becomes CmdID. Otherwise it stays in send mode and shows no message.
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                IntListResponse ilResp = resp as IntListResponse;
                if (ilResp != null && ilResp.values.Any())
                {
                    CmdID = ilResp.values.First();
                    GotoAbortMode();
                }
            }
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            // The mode does not change here: the button keeps showing Abort until UpdateDisplay
            // receives COMPLETE.
            AbortCommand cmd = new AbortCommand(CmdID);
            busy.StartBlocking("Aborting diagnostics...");
            App.CurAppliance.Comm.SendCommandAsync(cmd, null, OnAbortComplete, Dispatcher);
        }

        private void OnAbortComplete(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
        }

        private void OnPaneClosing(object sender, RoutedEventArgs e)
        {
            // Remove our diagnostic listener, and send an abort if we are still active
            if (IsAbortMode)
            {
                // The listener is removed before the abort is sent, so no more output is written
                // to a control whose pane is closing.
                ManagerBFDiagnosticEvent.UnsubscribeListener(CmdID);
                AbortCommand cmd = new AbortCommand(CmdID);
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, OnAbortComplete, Dispatcher);
            }
        }

        private void GotoAbortMode()
        {
            // The old handler is removed before the new one is added, so repeated switching never
            // leaves both handlers or duplicates attached.
            SendAbort.Click -= Send_Click;
            SendAbort.Click += Abort_Click;
            SendAbortTxt.Text = "Abort";

            // Add our event subscriber to display diagnostic streaming
            ManagerBFDiagnosticEvent.SubscribeListener(CmdID, UpdateDisplay);

            m_mode = Mode.ABORT;
        }

        /// <summary>
        /// DATA lines are appended, COMPLETE ends the command, ABORT only notes that the abort is
        /// in progress; other types are ignored.
        /// </summary>
        private void UpdateDisplay(BFDiagnosticEventType type, string msg)
        {
            switch (type)
            {
                case BFDiagnosticEventType.DATA:
                    AppendLine(msg);
                    break;
                case BFDiagnosticEventType.COMPLETE:
                    AppendLine("Request completed.");
                    GotoSendMode();
                    break;
                case BFDiagnosticEventType.ABORT:
                    AppendLine("Aborting request...");
                    break;
            }
        }

        private void AppendLine(string line)
        {
            // For example, with a viewport of 100, an offset of 400 and an extent of 500, 500 >=
            // 500, so the view follows new text; at offset 200 it stays at 200.
            bool atMax = Console.ViewportHeight + Console.VerticalOffset >= Console.ExtentHeight;
            double curOffset = Console.VerticalOffset;

            // Text is replaced as a whole, so the saved offset is restored afterwards to keep the
            // reader's place when not at the bottom.
            StringBuilder consoleText = new StringBuilder(Console.Text);
            consoleText.AppendLine(line);
            Console.Text = consoleText.ToString();

            if (atMax)
                Console.ScrollToEnd();
            else
                Console.ScrollToVerticalOffset(curOffset);
        }

        private void GotoSendMode()
        {
            SendAbort.Click -= Abort_Click;
            SendAbort.Click += Send_Click;
            SendAbortTxt.Text = "Send";

            // Remove our event subscriber and reset
            ManagerBFDiagnosticEvent.UnsubscribeListener(CmdID);
            // -1 marks that no command is active.
            CmdID = -1;

            m_mode = Mode.SEND;
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.Network_Diagnostics);
            String auditMessage = "Help Page: Network Diagnostics, accessed from Network Diagnostics page";
            // After showing the help page, records an audit entry with the appliance's current
            // config version through the edit handler.
            LogMessageEditCommand logCommand = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, auditMessage);
            App.CurAppliance.EditHandler.ExecuteCommand(logCommand, null, Dispatcher, null);
        }

        private void Ping_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).Focus();
        }

        /// <summary>
        /// Moving focus to the button takes it off the text box first, so a binding that updates on
        /// lost focus stores the typed value before Send_Click reads vm.Info.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendAbort.Focus();
                Send_Click(this, e);
            }
        }
    }
}
