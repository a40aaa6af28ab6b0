/*
 * Shows and edits the advanced settings of an MQTT adapter: protocol version, whether SSL/TLS is
 * on, the TLS protocol, the certificate mode and the names of the certificates used. The caller
 * sets the public properties and then calls InitializeContent, which copies them into the
 * controls. While the pane is open, the check handlers write the SSL flag and the certificate-mode
 * flags back to the properties at once and show or collapse the certificate rows. OK_Click reads
 * the remaining control values into the properties, sets ChangesAccepted and closes Host.
 * Certificate names come from pop-up menus listing the appliance's certificates, or from an import
 * whose callback fills the text box that matches the current mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.InterfaceControls;
using static SELLELIN.valreNo.EditModel.Cert;
using System.Collections.Generic;
using System.IO;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class MqttAdvAdapterControl : UserControl, IPaneContent
    {
        /// <summary>
        /// Null until OK or Cancel closes the pane, then true or false; exposed through
        /// ChangesAccepted.
        /// </summary>
        private bool? m_result;
        /// <summary>
        /// Set only through ReadOnly; also decides which control UserControl_Loaded focuses.
        /// </summary>
        private bool m_readonly;
        private string adapterName;
        private MqttAdapter.eMqttProtocolVersion mqttVersion;
        private bool enableSslTls;
        private MqttAdapter.eProtocol protocol;
        private bool noCertificate;
        private bool caSignedServerCertificate;
        private bool caCertificateFile;
        private bool userCertificates;
        private string caSignedCertCer;
        private string userCertCer;
        private string userCertPfx;

        public MqttAdvAdapterControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must run after the properties are set, because it only copies their current values into
        /// the controls. For each combo box it picks the first item whose text equals the enum's
        /// name, compared case-sensitively under the invariant culture. If no item matches, the
        /// selection is left as it was.
        /// </summary>
        public void InitializeContent(string adapterName)
        {
            AdapterName = adapterName;

            for (int i = 0; i < MQTTVersionControl.Items.Count; i++)
            {
                if (string.Compare((MQTTVersionControl.Items[i] as ComboBoxItem).Content as string, mqttVersion.ToString(),
                                   StringComparison.InvariantCulture) == 0)
                {
                    MQTTVersionControl.SelectedIndex = i;
                    break;
                }
            }
            EnableSslTlsControl.IsChecked = EnableSslTls;
            NoCertificateControl.IsChecked = NoCertificate;
            CaSignedServerCertificateControl.IsChecked = CaSignedServerCertificate;
            CaCertificateFileControl.IsChecked = CaCertificateFile;
            UserCertificatesControl.IsChecked = UserCertificates;
            // The IsEnabled test keeps the TLS controls disabled when ReadOnly has already turned
            // off the SSL/TLS checkbox, so this does not undo read-only mode.
            if (EnableSslTls)
            {
                if (EnableSslTlsControl.IsEnabled)
                {
                    ProtocolControl.IsEnabled = true;
                    NoCertificateControl.IsEnabled = true;
                    CaSignedServerCertificateControl.IsEnabled = true;
                    CaCertificateFileControl.IsEnabled = true;
                    UserCertificatesControl.IsEnabled = true;
                }
                for (int i = 0; i < ProtocolControl.Items.Count; i++)
                {
                    if (string.Compare((ProtocolControl.Items[i] as ComboBoxItem).Content as string, protocol.ToString(),
                                       StringComparison.InvariantCulture) == 0)
                    {
                        ProtocolControl.SelectedIndex = i;
                        break;
                    }
                }
                // The rows are shown from the stored flags, so a CA file or user certificate
                // chosen earlier is visible with its saved name at once.
                HandleCaCertificateFileVisibility(CaCertificateFile);
                HandleUserCertificatesVisibility(UserCertificates);
            }
            else
            {
                //select ProtocollCombobox Entry "None"
                ProtocolControl.SelectedIndex = 4;
                // With SSL/TLS off, every TLS option is disabled and both certificate rows are
                // hidden. Index 4 is the position that OK_Click maps to eProtocol.None.
                ProtocolControl.IsEnabled = false;
                NoCertificateControl.IsEnabled = false;
                CaSignedServerCertificateControl.IsEnabled = false;
                CaCertificateFileControl.IsEnabled = false;
                UserCertificatesControl.IsEnabled = false;
                HandleCaCertificateFileVisibility(false);
                HandleUserCertificatesVisibility(false);
            }
        }

        /// <summary>
        /// Showing the CA file row refills its text box from the stored caSignedCertCer. Collapsing
        /// it leaves the text as it is, so a name typed or picked earlier comes back if the row is
        /// shown again before OK.
        /// </summary>
        private void HandleCaCertificateFileVisibility(bool caCertificateFile)
        {
            if(caCertificateFile)
            {
                CASignedCertCerLabelControl.Visibility = Visibility.Visible;
                CASignedCertCerControl.Visibility = Visibility.Visible;
                CASignedCertCerBrowseControl.Visibility = Visibility.Visible;
                CASignedCertCerControl.Text = caSignedCertCer;
            }
            else
            {
                CASignedCertCerLabelControl.Visibility = Visibility.Collapsed;
                CASignedCertCerControl.Visibility = Visibility.Collapsed;
                CASignedCertCerBrowseControl.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same pattern as the CA row, but for the .cer and .pfx user-certificate rows. Both text
        /// boxes are refilled from the stored userCertCer and userCertPfx when the rows are shown.
        /// </summary>
        private void HandleUserCertificatesVisibility(bool userCertificates)
        {
            if(userCertificates)
            {
                UserCertCerLabelControl.Visibility = Visibility.Visible;
                UserCertCerControl.Visibility = Visibility.Visible;
                UserCertCerBrowseControl.Visibility = Visibility.Visible;
                UserCertCerControl.Text = userCertCer;
                UserCertPfxLabelControl.Visibility = Visibility.Visible;
                UserCertPfxControl.Visibility = Visibility.Visible;
                UserCertPfxBrowseControl.Visibility = Visibility.Visible;
                UserCertPfxControl.Text = userCertPfx;
            }
            else 
            {
                UserCertCerLabelControl.Visibility = Visibility.Collapsed;
                UserCertCerControl.Visibility = Visibility.Collapsed;
                UserCertCerBrowseControl.Visibility = Visibility.Collapsed;
                UserCertPfxLabelControl.Visibility = Visibility.Collapsed;
                UserCertPfxControl.Visibility = Visibility.Collapsed;
                UserCertPfxBrowseControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These properties are the pane's only way in and out. The caller sets them before
        /// InitializeContent and reads them back after ChangesAccepted is true.
        /// </summary>
        public string AdapterName
        {
            get { return adapterName; }
            set { adapterName = value; }
        }

        public MqttAdapter.eMqttProtocolVersion MqttVersion
        {
            get { return mqttVersion; }
            set { mqttVersion = value; }
        }

        public bool EnableSslTls {
            get { return enableSslTls; }
            set { enableSslTls = value; }
        }

        public MqttAdapter.eProtocol Protocol {
            get { return protocol; }
            set { protocol = value; }
        }

        public bool NoCertificate
        {
            get { return noCertificate; }
            set { noCertificate = value; }
        }
        public bool CaSignedServerCertificate
        {
            get { return caSignedServerCertificate; }
            set { caSignedServerCertificate = value; }
        }
        public bool CaCertificateFile
        {
            get { return caCertificateFile; }
            set { caCertificateFile = value; }
        }
        public bool UserCertificates
        {
            get { return userCertificates; }
            set { userCertificates = value; }
        }
        /// <summary>
        /// The three certificate-name properties change only in OK_Click, and only when SSL/TLS is
        /// enabled. With SSL/TLS off they keep the values the caller passed in.
        /// </summary>
        public string CASignedCertCer
        {
            get { return caSignedCertCer; }
            set { caSignedCertCer = value; }
        }

        public string UserCertCer
        {
            get { return userCertCer; }
            set { userCertCer = value; }
        }

        public string UserCertPfx
        {
            get { return userCertPfx; }
            set { userCertPfx = value; }
        }

        /// <summary>
        /// Read-only result. It stays null if the pane is closed some other way than through OK or
        /// Cancel.
        /// </summary>
        public bool? ChangesAccepted
        {
            get { return m_result; }
        }

        public ViewPane Host { get; set; }

        /// <summary>
        /// In read-only mode the inputs are disabled, so focus goes to Cancel, which ReadOnly never
        /// disables.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_readonly)
            {
                Cancel.Focus();
            }
            else
            {
                MQTTVersionControl.Focus();
            }
        }

        /// <summary>
        /// When SSL/TLS is off, Protocol and the four certificate flags are not read from the
        /// controls and keep their earlier values.
        /// </summary>
        void OK_Click(object sender, RoutedEventArgs e)
        {
            if (EnableSslTls)
            {
                // The items (Tls, Tls11, Tls12, Tls13, None) are not spelled as the enum names, so
                // the selection is mapped by its position in the list.
                MqttAdapter.eProtocol[] protocols = { MqttAdapter.eProtocol.TLSv1_0, MqttAdapter.eProtocol.TLSv1_1,
                    MqttAdapter.eProtocol.TLSv1_2, MqttAdapter.eProtocol.TLSv1_3, MqttAdapter.eProtocol.None };
                // SelectedIndex is -1 when nothing is selected; Protocol then keeps its previous
                // value. Worked case: index 2 maps to protocols[2], which is TLSv1_2.
                if (ProtocolControl.SelectedIndex >= 0)
                {
                    Protocol = protocols[ProtocolControl.SelectedIndex];
                }
                // Returning here leaves m_result unset and Host open, so the user can correct the
                // protocol. Nothing below this point, including the MQTT version, is stored on
                // this path.
                if (Protocol == MqttAdapter.eProtocol.None)
                {
                    InterfaceControls.Util.ShowMessageBox(
                       "When SSL/TLS is enabled, the Protocol must not be set to None.",
                       "SSL/TLS Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    ProtocolControl.Focus();
                    return;
                }
                // IsChecked is a nullable bool, so an indeterminate (null) state is stored as
                // false.
                NoCertificate = NoCertificateControl.IsChecked != null && NoCertificateControl.IsChecked.Value;
                CaSignedServerCertificate = CaSignedServerCertificateControl.IsChecked != null && CaSignedServerCertificateControl.IsChecked.Value;
                CaCertificateFile = CaCertificateFileControl.IsChecked != null && CaCertificateFileControl.IsChecked.Value;
                UserCertificates = UserCertificatesControl.IsChecked != null && UserCertificatesControl.IsChecked.Value;
                // The texts are copied even when their rows are collapsed, so a name entered for a
                // mode that is no longer selected is still stored.
                caSignedCertCer = CASignedCertCerControl.Text;
                userCertCer = UserCertCerControl.Text;
                userCertPfx = UserCertPfxControl.Text;
            }
            // The items V310, V311 and V500 are in the order of the enum values v3_1, v3_1_1 and v5_0_0.
            if (MQTTVersionControl.SelectedIndex >= 0)
            {
                // Enum arithmetic that needs the three version values to be consecutive. For
                // example, index 2 gives v3_1 + 2, which is v5_0_0. A negative index leaves
                // MqttVersion unchanged.
                MqttVersion = MqttAdapter.eMqttProtocolVersion.v3_1 + MQTTVersionControl.SelectedIndex;
            }
            // The result is set before Host.Close runs, so it is already available while the pane
            // closes. Without a Host the result is still recorded, but nothing closes.
            m_result = true;
            if (Host != null)
            {
                Host.Close();
            }
        }

        /// <summary>
        /// Cancel does not copy values from the controls. EnableSslTls and the certificate-mode
        /// flags were already written by the check handlers while the user clicked, and Cancel does
        /// not restore them.
        /// </summary>
        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;
            if (Host != null)
            {
                Host.Close();
            }
        }

        /// <summary>
        /// Disables every input and OK, but leaves Cancel and the browse, import and
        /// certificate-manager buttons untouched. The TLS controls are disabled here even when
        /// SSL/TLS is off.
        /// </summary>
        public bool ReadOnly
        {
            get => m_readonly;
            set
            {
                m_readonly = value;
                MQTTVersionControl.IsEnabled = !m_readonly;
                EnableSslTlsControl.IsEnabled = !m_readonly;
                ProtocolControl.IsEnabled = !m_readonly;
                NoCertificateControl.IsEnabled = !m_readonly;
                CaSignedServerCertificateControl.IsEnabled = !m_readonly;
                CaCertificateFileControl.IsEnabled = !m_readonly;
                UserCertificatesControl.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
            }
        }

        /// <summary>
        /// Opens the MQTT adapter help topic, then records the access as a SYSTEM log entry. The
        /// entry is stamped with the current configuration version and sent through the appliance's
        /// edit handler.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp( AppContainer.configWindow, ContextIDs.MQTT_Adapter ) ;

            //
            // Create a log message and send it to the appliance
            //
            string message = "Help Page: Mqtt Adapter, accessed from Mqtt Adapter Advanced Settings page";
            // The command carries the current configuration version and the fixed message text
            // above.
            LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, message);
            // The trailing null arguments pass no completion callbacks, so the result of sending
            // the log entry is not reported back to this pane.
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, this.Dispatcher, null);
        }

        //
        // Handle check/uncheck enable for each radiobutton
        //
        private void EnableSslTlsControl_Checked(object sender, RoutedEventArgs e)
        {
            // The property is updated as soon as the box is checked, not when OK is pressed.
            EnableSslTls = true;
            // The guard keeps read-only mode in force: when ReadOnly has disabled the checkbox,
            // the TLS controls are not enabled again.
            if(EnableSslTlsControl.IsEnabled)
            {
                ProtocolControl.IsEnabled = true;
                NoCertificateControl.IsEnabled = true;
                CaSignedServerCertificateControl.IsEnabled = true;
                CaCertificateFileControl.IsEnabled = true;
                UserCertificatesControl.IsEnabled = true;
            }
            // Restores the certificate rows that match the mode flags still held from before
            // SSL/TLS was switched off.
            HandleCaCertificateFileVisibility(CaCertificateFile);
            HandleUserCertificatesVisibility(UserCertificates);
        }

        private void EnableSslTlsControl_Unchecked(object sender, RoutedEventArgs e)
        {
            // Switching SSL/TLS off keeps the mode flags and certificate names, so switching it
            // back on restores the earlier layout.
            EnableSslTls = false;
            if(EnableSslTlsControl.IsEnabled)
            {
                ProtocolControl.IsEnabled = false;
                NoCertificateControl.IsEnabled = false;
                CaSignedServerCertificateControl.IsEnabled = false;
                CaCertificateFileControl.IsEnabled = false;
                UserCertificatesControl.IsEnabled = false;
            }
            HandleCaCertificateFileVisibility(false);
            HandleUserCertificatesVisibility(false);
        }

        /// <summary>
        /// Each mode's Checked handler sets the row visibility for that mode. The Unchecked
        /// handlers only clear their own flag, so the layout is set by whichever mode is checked
        /// next.
        /// </summary>
        private void NoCertificateControl_Checked(object sender, RoutedEventArgs e)
        {
            // The no-certificate mode needs neither row, so both are hidden.
            NoCertificate = true;
            HandleCaCertificateFileVisibility(false);
            HandleUserCertificatesVisibility(false);
        }

        private void NoCertificateControl_Unchecked(object sender, RoutedEventArgs e)
        {
            NoCertificate = false;
        }

        private void CaSignedServerCertificateControl_Checked(object sender, RoutedEventArgs e)
        {
            // A CA-signed server certificate needs no file name here, so both rows are hidden.
            CaSignedServerCertificate = true;
            HandleCaCertificateFileVisibility(false);
            HandleUserCertificatesVisibility(false);
        }

        private void CaSignedServerCertificateControl_Unchecked(object sender, RoutedEventArgs e)
        {
            CaSignedServerCertificate = false;
        }

        private void CaCertificateFileControl_Checked(object sender, RoutedEventArgs e)
        {
            // Only the CA file row is shown; the user-certificate rows are hidden.
            CaCertificateFile = true;
            HandleCaCertificateFileVisibility(true);
            HandleUserCertificatesVisibility(false);
        }

        private void CaCertificateFileControl_Unchecked(object sender, RoutedEventArgs e)
        {
            CaCertificateFile = false;
        }

        private void UserCertificatesControl_Checked(object sender, RoutedEventArgs e)
        {
            // The user .cer and .pfx rows are shown together; the CA file row is hidden.
            UserCertificates = true;
            HandleCaCertificateFileVisibility(false);
            HandleUserCertificatesVisibility(true);
        }

        private void UserCertificatesControl_Unchecked(object sender, RoutedEventArgs e)
        {
            UserCertificates = false;
        }

        /// <summary>
        /// Lists the appliance's User certificates with the .cer extension. An empty list shows a
        /// message and opens no menu. Otherwise the pop-up menu has one disabled, bold, italic
        /// title item with an icon, followed by one clickable item per certificate name.
        /// </summary>
        private void CASignedCertCerBrowseControl_Click(object sender, RoutedEventArgs e)
        {
            List<string> certList = CertManagerVM.GetInstance().GetCertList(CertType.User, ".cer");
            if (certList.Count == 0)
            {
                AppContainer.ShowMessageBox("No cer certificates defined in appliance.");
                return;
            }

            ContextMenu menu = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = "Select CA Signed Cer Certificate";
            item.FontWeight = FontWeights.Bold;
            item.FontStyle = FontStyles.Italic;
            item.FontSize = 14;
            item.IsEnabled = false;

            // The icon address is built from the scheme and host of the startup URI, resolved
            // against the pack application base, with /Images/cursor.png appended.
            var uri = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
            var imageUri = new Uri(uri.Scheme + "://" + uri.DnsSafeHost + "/Images/cursor.png", UriKind.RelativeOrAbsolute);
            item.Icon = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(imageUri)
            };
            menu.Items.Add(item);

            foreach (string cert in certList)
            {
                item = new MenuItem();
                item.Header = cert;
                // Each item gets its own handler. The handler detaches itself when clicked and
                // puts that item's header into the CA file text box.
                item.Click += new RoutedEventHandler(CASignedCertCerSelectComplete);
                menu.Items.Add(item);
            }
            // This menu opens above the browse button; the two user-certificate menus open above
            // their text boxes instead.
            menu.PlacementTarget = CASignedCertCerBrowseControl;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menu.IsOpen = true;
        }

        void CASignedCertCerSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= new RoutedEventHandler(CASignedCertCerSelectComplete);
            // The header is the certificate name exactly as GetCertList returned it. Only the text
            // box changes here; the stored name is updated in OK_Click.
            string certName = (sender as MenuItem).Header as string;
            CASignedCertCerControl.Text = certName;
        }

        /// <summary>
        /// Same menu as the CA browse, built from the same .cer list, but the chosen name goes to
        /// the user .cer text box.
        /// </summary>
        private void UserCertCerBrowseControl_Click(object sender, RoutedEventArgs e)
        {
            List<string> certList = CertManagerVM.GetInstance().GetCertList(CertType.User, ".cer");
            if (certList.Count == 0)
            {
                AppContainer.ShowMessageBox("No cer certificates defined in appliance.");
                return;
            }

            ContextMenu menu = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = "Select User Cer Certificate";
            item.FontWeight = FontWeights.Bold;
            item.FontStyle = FontStyles.Italic;
            item.FontSize = 14;
            item.IsEnabled = false;

            var uri = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
            var imageUri = new Uri(uri.Scheme + "://" + uri.DnsSafeHost + "/Images/cursor.png", UriKind.RelativeOrAbsolute);
            item.Icon = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(imageUri)
            };
            menu.Items.Add(item);

            foreach (string cert in certList)
            {
                item = new MenuItem();
                item.Header = cert;
                item.Click += new RoutedEventHandler(UserCertCerSelectComplete);
                menu.Items.Add(item);
            }
            menu.PlacementTarget = UserCertCerControl;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menu.IsOpen = true;
        }

        void UserCertCerSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= new RoutedEventHandler(UserCertCerSelectComplete);
            // The chosen name only fills the text box; UserCertCer is updated in OK_Click.
            string certName = (sender as MenuItem).Header as string;
            UserCertCerControl.Text = certName;
        }

        /// <summary>
        /// Same pattern, but it lists .pfx User certificates, and an empty list produces the
        /// pfx-specific message.
        /// </summary>
        private void UserCertPfxBrowseControl_Click(object sender, RoutedEventArgs e)
        {
            List<string> certList = CertManagerVM.GetInstance().GetCertList(CertType.User, ".pfx");
            if (certList.Count == 0)
            {
                AppContainer.ShowMessageBox("No pfx certificates defined in appliance.");
                return;
            }

            ContextMenu menu = new ContextMenu();

            MenuItem item = new MenuItem();
            item.Header = "Select User Pfx Certificate";
            item.FontWeight = FontWeights.Bold;
            item.FontStyle = FontStyles.Italic;
            item.FontSize = 14;
            item.IsEnabled = false;

            var uri = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
            var imageUri = new Uri(uri.Scheme + "://" + uri.DnsSafeHost + "/Images/cursor.png", UriKind.RelativeOrAbsolute);
            item.Icon = new Image()
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(imageUri)
            };
            menu.Items.Add(item);

            foreach (string cert in certList)
            {
                item = new MenuItem();
                item.Header = cert;
                item.Click += new RoutedEventHandler(UserCertPfxSelectComplete);
                menu.Items.Add(item);
            }
            menu.PlacementTarget = UserCertPfxControl;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            menu.IsOpen = true;
        }

        void UserCertPfxSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= new RoutedEventHandler(UserCertPfxSelectComplete);
            // Fills only the .pfx text box; UserCertPfx is updated in OK_Click.
            string certName = (sender as MenuItem).Header as string;
            UserCertPfxControl.Text = certName;
        }

        #region Cert import from file system
        /// <summary>
        /// Starts an import of a User certificate. ImportComplete is passed as the callback and
        /// receives the imported certificate's name.
        /// </summary>
        private void ImportCert_Click(object sender, RoutedEventArgs e)
        {
            CertManagerVM.GetInstance().ImportCert(CertType.User, null, ImportComplete);
        }
        /// <summary>
        /// Sends the imported name to a text box chosen by the current mode. CA file mode fills the
        /// CA box. In user mode the extension decides, with an exact, case-sensitive match:
        /// "client.pfx" goes to the .pfx box, while "client.cer" or "client.PFX" goes to the .cer
        /// box. In any other mode the name is not placed anywhere.
        /// </summary>
        private void ImportComplete(string certName)
        {
            if (CaCertificateFile)
            {
                CASignedCertCerControl.Text = certName;
            }
            else if (UserCertificates)
            {
                string ext = Path.GetExtension(certName);
                if(ext == ".pfx")
                {
                    UserCertPfxControl.Text = certName;
                }
                else
                {
                    UserCertCerControl.Text = certName;
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the certificate manager pane filtered to User certificates. Nothing in this pane
        /// is refreshed afterwards, but the browse menus read the certificate list again each time
        /// they open.
        /// </summary>
        private void CertManager_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenCertManagerPane(CertType.User);
        }
    }
}
