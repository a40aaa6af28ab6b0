/*
 * The address box takes "host" or "host:port" and is parsed into a host and port before
 * Connect(host, port) runs. If no user is set yet, that connect opens a login dialog first,
 * holding the host and port in m_pendHost and m_pendPort, and resumes once the dialog is accepted.
 * The parameterless Connect() and Disconnect() change only the display. ShowBusy and
 * StopConnecting turn the busy indicator on and off and disable or re-enable the connect side. A
 * logout while connected is a two-step sequence: LoginBtn_Click sets PendingLogout and unloads the
 * appliance, and Disconnect() clears the login once the disconnect arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.MenuBar
{
    /// <summary>
    /// The connect area of the menu bar: the user, the saved appliance addresses
    /// (AppContainer.CONNECTIONS_PATH, shared with the Manager), connect/disconnect and the
    /// connecting/downloading indicator. The connection itself is made by AppContainer.CurAppliance;
    /// ConfigWindow reacts to its Connected/Disconnected events and drives this bar's display.
    /// </summary>
    public partial class ConnectionBar : UserControl
    {
        /// <summary>
        /// Used whenever the box text has no parseable port, and left out of the saved text when a
        /// port equals it, so the default port is saved as a bare host.
        /// </summary>
        public const int DefaultPort = EditModel.ManagerObjects.Subnet.CommandPort;

        /// <summary>
        /// The host held while the login dialog is open; LoginConnectAccepted reads it to finish
        /// the connect.
        /// </summary>
        private string m_pendHost;
        /// <summary>
        /// Set by Connect(host, port) before the login dialog opens and reset after use, so a
        /// direct LoginConnect(host) call connects on the default port.
        /// </summary>
        private int m_pendPort = DefaultPort;

        public ConnectionBar()
        {
            InitializeComponent();
            // Points the address box at the saved connections file, which it reads and writes
            // through SaveSelection.
            connectBox.File = AppContainer.CONNECTIONS_PATH;
        }

        #region Connect
        /// <summary>
        /// Sets the user and connects (command-line start).
        /// </summary>
        public void Connect(string username, string password, string host, int port)
        {
            // Setting the login first means the Username check in Connect(host, port) finds a user
            // and goes straight to connecting, unless a null username is passed.
            FinishLogin(username, password);
            Connect(host, port);
        }

        public void Connect(string host, int port)
        {
            // A second connect while one is running is refused, not queued.
            if (AppContainer.CurAppliance.IsConnecting)
            {
                AppContainer.ShowMessageBox("Can't connect to appliance. An appliance connection is in process...",
                                            "Connect Failed", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }

            // A running reconnect must end before a new connect; answering No leaves the reconnect
            // running.
            if (AppContainer.configWindow.IsReconnecting)
            {
                if (AppContainer.ShowMessageBox("Would you like to cancel the current reconnection process and connect to this appliance?",
                                                "Canceling Reconnect", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes)
                    != MessageBoxResult.Yes)
                {
                    return;
                }
                AppContainer.configWindow.EndReconnect();
            }

            // Without a user, the login dialog opens instead, and LoginConnectAccepted calls this
            // method again with the saved host and port.
            if (AppContainer.CurAppliance.Username == null)
            {
                m_pendPort = port;
                LoginConnect(host);
                return;
            }

            // Busy is shown before the call. On success, the Connected path ends in Connect(),
            // which hides it; on an InvalidOperationException, StopConnecting below hides it.
            ShowBusy("Connecting...");
            try
            {
                AppContainer.CurAppliance.Connect(host, port, Dispatcher);
            }
            catch (InvalidOperationException e)
            {
                AppContainer.ShowMessageBox(e.Message, "Failed to Connect", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                StopConnecting();
            }
        }

        /// <summary>
        /// Connects to the address in the box: "host" or "host:port".
        /// </summary>
        public void ConnectWithBoxText()
        {
            // A null text counts as empty; an empty box takes focus instead of connecting.
            string text = (connectBox.Text ?? "").Trim();
            if (text.Length == 0)
            {
                connectBox.Focus();
                return;
            }

            // The text after the last colon is the port only if it parses. "plc1:4000" gives host
            // "plc1" and port 4000. For "plc1:abc", TryParse fails and leaves port 0, so it is
            // reset to DefaultPort and the whole text is the host. A leading colon (colon == 0) is
            // never split.
            int port = DefaultPort;
            int colon = text.LastIndexOf(':');
            if (colon > 0 && Int32.TryParse(text.Substring(colon + 1), out port))
                text = text.Substring(0, colon);
            else
                port = DefaultPort;

            Connect(text, port);
        }

        /// <summary>
        /// The menu's Connect item: connects to the address in the box, or lets the user enter one.
        /// </summary>
        public void OpenConnectionBox()
        {
            // The menu item checks this itself so it warns before reading the box; Connect(host,
            // port) would otherwise show its own message.
            if (AppContainer.CurAppliance.IsConnecting)
            {
                AppContainer.ShowMessageBox("A connection is in progress... The current connection must be aborted to proceed.",
                                            "Connection in Progress", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            ConnectWithBoxText();
        }

        /// <summary>
        /// Shared end of every busy state: it runs for a failed connect, a finished download, and
        /// both connected and disconnected displays.
        /// </summary>
        public void StopConnecting()
        {
            Connecting.Visibility = Visibility.Hidden;
            DisconnectedPanel.IsEnabled = true;
        }

        /// <summary>
        /// The appliance is connected: show the disconnect side.
        /// </summary>
        public void Connect()
        {
            StopConnecting();
            // Shows the host the appliance actually reports, not the box text.
            hostName.Text = AppContainer.CurAppliance.Host;
            DisconnectedPanel.Visibility = Visibility.Collapsed;
            ConnectedPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The appliance is disconnected: show the connect side. A logout asked for while
        /// connected ends here.
        /// </summary>
        public void Disconnect()
        {
            StopConnecting();
            hostName.Text = "";
            projectName.Text = "";
            ConnectedPanel.Visibility = Visibility.Collapsed;
            DisconnectedPanel.Visibility = Visibility.Visible;

            // If a new connection is already under way, the pending logout stays set for the
            // Connected handler to deal with.
            if (AppContainer.configWindow.PendingLogout && !AppContainer.CurAppliance.IsConnecting)
            {
                AppContainer.configWindow.PendingLogout = false;
                ClearLogin();
            }
        }

        public void StartDownloading()
        {
            // Downloading reuses the connecting indicator, so StopDownloading only has to call
            // StopConnecting.
            ShowBusy("Downloading devices...");
        }

        public void StopDownloading()
        {
            StopConnecting();
        }

        /// <summary>
        /// Keeps a connected address at the top of the saved connections.
        /// </summary>
        public void SaveConnection(string addr, int port)
        {
            // Written in the form ConnectWithBoxText parses back. Port 4000 gives "plc1:4000"; the
            // default port gives just "plc1".
            connectBox.Text = (port != DefaultPort) ? String.Format("{0}:{1}", addr, port) : addr;
            connectBox.SaveSelection();
        }

        public void LoadProject()
        {
            projectName.Text = (AppContainer.Project != null) ? AppContainer.Project.Name : "";
        }

        private void ShowBusy(string message)
        {
            // Disabling the disconnected panel blocks a second connect from the bar while busy.
            connectingLabel.Content = message;
            Connecting.Visibility = Visibility.Visible;
            DisconnectedPanel.IsEnabled = false;
        }
        #endregion

        #region Login
        public void LoginConnect(string host)
        {
            m_pendHost = host;
            Login(LoginConnectAccepted, "Login");
        }

        /// <summary>
        /// The dialog is prefilled with the current credentials. Each call builds a new dialog, so
        /// the handler is attached to that one dialog only.
        /// </summary>
        private void Login(EventHandler handler, string name)
        {
            var ldlg = new LoginDlg();
            ldlg.ChangesAccepted += handler;
            ldlg.ChangeName(name);
            ldlg.Username = AppContainer.CurAppliance.Username;
            ldlg.Password = AppContainer.CurAppliance.Password;
            AppContainer.configWindow.OpenDialog("Set User", ldlg);
        }

        private void LoginAccepted(object sender, EventArgs e)
        {
            var ldlg = sender as LoginDlg;
            // The handler removes itself, so it runs once per dialog.
            ldlg.ChangesAccepted -= LoginAccepted;
            FinishLogin(ldlg.Username, ldlg.Password);
        }

        private void LoginConnectAccepted(object sender, EventArgs e)
        {
            var ldlg = sender as LoginDlg;
            ldlg.ChangesAccepted -= LoginConnectAccepted;
            FinishLogin(ldlg.Username, ldlg.Password);
            // The pending port is reset only after the connect has read it.
            Connect(m_pendHost, m_pendPort);
            m_pendPort = DefaultPort;
        }

        private void FinishLogin(string username, string password)
        {
            AppContainer.CurAppliance.SetLogin(username, password);
            UserBox.Text = username;
            // Black text marks a set user; ClearLogin restores the grey "None".
            UserBox.Foreground = Brushes.Black;
        }

        private void ClearLogin()
        {
            AppContainer.CurAppliance.SetLogin(null, null);
            UserBox.Text = "None";
            UserBox.Foreground = Brushes.Gray;
        }

        /// <summary>
        /// Sets a user when none is set; otherwise logs out, which needs a disconnect first.
        /// </summary>
        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.Username == null)
            {
                Login(LoginAccepted, "Accept");
                return;
            }

            // Three cases follow. When disconnected, the logout happens at once unless a connect
            // is running. When a logout is already pending, the confirmation is skipped. Otherwise
            // the user is asked to disconnect first.
            ConfigWindow window = AppContainer.configWindow;
            if (window.IsDisconnected)
            {
                if (AppContainer.CurAppliance.IsConnecting)
                {
                    AppContainer.ShowMessageBox("You can't log out while connecting to an appliance. Wait until the connection is completed.",
                                                "Connecting to Appliance", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                ClearLogin();
            }
            else if (!window.PendingLogout &&
                     AppContainer.ShowMessageBox("Logging out requires that you disconnect from the appliance. Do you want to disconnect?",
                                                 "Confirm Disconnect", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
                     == MessageBoxResult.Yes)
            {
                // A reconnecting window holds no live connection, so ending the reconnect allows
                // an immediate logout.
                if (window.IsReconnecting)
                {
                    window.EndReconnect();
                    ClearLogin();
                }
                else
                {
                    // While connecting, the Connected handler drops the new connection.
                    window.PendingLogout = true;
                    // When connected, unloading leads to Disconnect(), which clears the login. If
                    // unloading returns false, the flag is dropped so the login is kept.
                    if (window.IsConnected && !window.UnloadAppliance())
                        window.PendingLogout = false;
                }
            }
        }
        #endregion

        private void connect_Click(object sender, RoutedEventArgs e)
        {
            ConnectWithBoxText();
        }

        private void connectBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled stops the Enter key from being processed further once it has started a
            // connect.
            if (e.Key == Key.Enter)
            {
                ConnectWithBoxText();
                e.Handled = true;
            }
        }

        private void disconnect_Click(object sender, RoutedEventArgs e)
        {
            // During a reconnect, disconnect ends the reconnect attempts; otherwise it unloads the
            // connected appliance.
            if (AppContainer.configWindow.IsReconnecting)
                AppContainer.configWindow.EndReconnect();
            else
                AppContainer.configWindow.UnloadAppliance();
        }
    }
}
