/*
 * Edits one subnet's address settings in a pane, using five address modes held in the AddressMode
 * combo box: single address, range, CIDR, mask and wildcard, at indices 0 to 4. Assigning Subnet
 * binds the object and, once the control is loaded, fills the mode's boxes through
 * LoadAddressSettings; ClearAddressMode and SetAddressMode hide and show each mode's inputs.
 * AcceptChanges parses the chosen mode's text, asks before writing any range of 4000 or more
 * addresses, stores the result on the subnet, then closes the host pane and raises
 * ChangesAccepted. CancelChanges drops the subnet reference and raises ChangesCanceled instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.valreNoManager {
	/// <summary>
	/// Interaction logic for SubnetSettingsControl.xaml
	/// </summary>
	public partial class SubnetSettingsControl : UserControl, SELLELIN.Controls.ViewPaneLibrary.IPaneContent {
		/// <summary>
		/// Both events bubble, so any ancestor element can handle them without a direct reference
		/// to this control.
		/// </summary>
		public static readonly RoutedEvent ChangesAcceptedEvent = EventManager.RegisterRoutedEvent("ChangesAccepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubnetSettingsControl));
		public static readonly RoutedEvent ChangesCanceledEvent = EventManager.RegisterRoutedEvent("ChangesCanceled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubnetSettingsControl));
		/// <summary>
		/// Occurs when a new subnet has been confirmed.
		/// </summary>
		public event RoutedEventHandler ChangesAccepted {
			add { AddHandler(ChangesAcceptedEvent, value); }
			remove { RemoveHandler(ChangesAcceptedEvent, value); }
		}

		/// <summary>
		/// Occurs when a new subnet has been canceled.
		/// </summary>
		public event RoutedEventHandler ChangesCanceled {
			add { AddHandler(ChangesCanceledEvent, value); }
			remove { RemoveHandler(ChangesCanceledEvent, value); }
		}

		/// <summary>
		/// The subnet being edited; AcceptChanges writes into it, and CancelChanges sets it to
		/// null.
		/// </summary>
		private SELLELIN.valreNo.EditModel.ManagerObjects.Subnet m_subnet;
		/// <summary>
		/// Optional hosting pane, closed after accept or cancel when one has been assigned.
		/// </summary>
		private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;

		public SubnetSettingsControl() {
			InitializeComponent();
		}

		/// <summary>
		/// A subnet assigned before the control loaded has had its boxes left empty, so they are
		/// filled here instead.
		/// </summary>
		private void subnetControl_Loaded(object sender, RoutedEventArgs e) {
			// Load the current Object's Address Mode
			if (m_subnet != null) { LoadAddressSettings(); }
			IdentifierBox.Focus();
		}

		/// <summary>
		/// Gets or sets the Subnet object to display/edit.
		/// </summary>
		public SELLELIN.valreNo.EditModel.ManagerObjects.Subnet Subnet {
			get { return m_subnet; }
			set {
				m_subnet = value;

				// Before load the address boxes are left alone, and the Loaded handler fills them
				// later; the radio button and DataContext are set either way.
				if (this.IsLoaded) { LoadAddressSettings(); }
				if (m_subnet.DisplayName) {
					displayName.IsChecked = true;
				} else {
					displayAddress.IsChecked = true;
				}
				this.DataContext = value;
			}
		}

		/// <summary>
		/// Hides the inputs of the currently selected mode, picks the index matching the subnet's
		/// mode, fills those boxes, then shows them.
		/// </summary>
		private void LoadAddressSettings() {
			ClearAddressMode(AddressMode.SelectedIndex);
			switch (m_subnet.AddressMode) {
				case SELLELIN.valreNo.EditModel.ManagerObjects.SubnetAddressMode.Single:
					// Single mode doubles as wildcard mode: an address string containing '*'
					// selects index 4 rather than 0.
					if (m_subnet.AddressString.Contains('*')) {
						AddressMode.SelectedIndex = 4;
						WildcardBox.Text = m_subnet.AddressString;
					} else {
						AddressMode.SelectedIndex = 0;
						SingleAddrBox.Text = m_subnet.AddressString;
					}
					break;
				case SELLELIN.valreNo.EditModel.ManagerObjects.SubnetAddressMode.Range:
					AddressMode.SelectedIndex = 1;
					AddrRngBox1.Text = m_subnet.AddressString;
					AddrRngBox2.Text = m_subnet.SecondAddressString;
					break;
				case SELLELIN.valreNo.EditModel.ManagerObjects.SubnetAddressMode.Cidr:
					AddressMode.SelectedIndex = 2;
					string[] components = m_subnet.AddressString.Split('/');
					CIDRAddr.Text = components[0];
					CIDRPrefix.Text = components[1];
					break;
				case SELLELIN.valreNo.EditModel.ManagerObjects.SubnetAddressMode.Mask:
					AddressMode.SelectedIndex = 3;
					NetworkMaskBox.Text = m_subnet.AddressString;
					NetworkAddBox.Text = m_subnet.SecondAddressString;
					break;
			}
			SetAddressMode(AddressMode.SelectedIndex);
		}

		/// <summary>
		/// Runs only after load; the outgoing item's boxes are hidden and the incoming item's boxes
		/// are shown, each found by mapping the item container back to its index.
		/// </summary>
		private void AddressModeChanged(object sender, SelectionChangedEventArgs e) {
			if (this.IsLoaded) {
				if (e.RemovedItems.Count > 0) {
					ClearAddressMode(AddressMode.ItemContainerGenerator.IndexFromContainer(e.RemovedItems[0] as DependencyObject));
				}
				if (e.AddedItems.Count > 0) {
					SetAddressMode(AddressMode.ItemContainerGenerator.IndexFromContainer(e.AddedItems[0] as DependencyObject));
				}
			}
		}

		/// <summary>
		/// Updates the pane to hide the selected addressing mode's boxes.
		/// </summary>
		/// <param name="mode">The selected mode's zero-based index in the ComboBox.</param>
		private void ClearAddressMode(int mode) {
			switch (mode) {
				case 0:
					if (!SingleAddrBox.IsValid) { SingleAddrBox.Text = "..."; }
					SingleAddrBox.Visibility = Visibility.Collapsed;
					break;
				case 1:
					if (!AddrRngBox1.IsValid) { AddrRngBox1.Text = "..."; }
					if (!AddrRngBox2.IsValid) { AddrRngBox2.Text = "..."; }
					AddrRngBox1.Visibility = Visibility.Collapsed;
					AddrRngBox2.Visibility = Visibility.Collapsed;
					break;
				case 2:
					if (!CIDRAddr.IsValid) { CIDRAddr.Text = "..."; }
					CIDRGrid.Visibility = Visibility.Collapsed;
					break;
				case 3:
					if (!NetworkMaskBox.IsValid) { NetworkMaskBox.Text = "..."; }
					if (!NetworkAddBox.IsValid) { NetworkAddBox.Text = "..."; }
					maskLabel.Visibility = Visibility.Collapsed;
					NetworkMaskBox.Visibility = Visibility.Collapsed;
					netAddrLabel.Visibility = Visibility.Collapsed;
					NetworkAddBox.Visibility = Visibility.Collapsed;
					break;
				case 4:
					WildcardBox.Visibility = Visibility.Collapsed;
					break;
			}
		}

		/// <summary>
		/// Updates the pane to show the selected addressing mode's boxes.
		/// </summary>
		/// <param name="mode">The selected mode's zero-based index in the ComboBox.</param>
		private void SetAddressMode(int mode) {
			switch (mode) {
				case 0:
					SingleAddrBox.Visibility = Visibility.Visible;
					break;
				case 1:
					AddrRngBox1.Visibility = Visibility.Visible;
					AddrRngBox2.Visibility = Visibility.Visible;
					break;
				case 2:
					CIDRGrid.Visibility = Visibility.Visible;
					break;
				case 3:
					maskLabel.Visibility = Visibility.Visible;
					NetworkMaskBox.Visibility = Visibility.Visible;
					netAddrLabel.Visibility = Visibility.Visible;
					NetworkAddBox.Visibility = Visibility.Visible;
					break;
				case 4:
					WildcardBox.Visibility = Visibility.Visible;
					break;
			}
		}

		private void OKButton_Click(object sender, RoutedEventArgs e) {
			AcceptChanges();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			CancelChanges();
		}

		/// <summary>
		/// Any exception from parsing or storing shows a warning and returns with the pane still
		/// open, so the user can correct the entry.
		/// </summary>
		public void AcceptChanges() {
			try {
				System.Net.IPAddress start, end;
				long numAddresses;
				switch (AddressMode.SelectedIndex) {
					// Only the single-address mode skips the address-count check.
					case 0: // Single Address Handling
						m_subnet.SetSingleAddress(SingleAddrBox.Text);
						break;
					case 1: // Address Range Handling
						// The range is parsed and counted before anything is stored, so declining
						// the warning leaves the subnet unchanged.
						SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.GetAddressRange(this.AddrRngBox1.Text, this.AddrRngBox2.Text, out start, out end);
						numAddresses = SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.CalculateNumAddresses(start, end);
						if (ConfirmAddressCount(numAddresses)) {
							m_subnet.SetAddressRange(this.AddrRngBox1.Text, this.AddrRngBox2.Text);
						} else { // Return without closing the window for the user to acknowledge the large subnet warning
							return;
						}
						break;
					case 2: // CIDR Handling
						// The two boxes are joined into one "address/prefix" string, the same form
						// LoadAddressSettings splits apart.
						string cidrAddr = string.Format("{0}/{1}", this.CIDRAddr.Text, this.CIDRPrefix.Text);
						SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.GetCidrSubnet(cidrAddr, out start, out end);
						numAddresses = SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.CalculateNumAddresses(start, end);
						if (ConfirmAddressCount(numAddresses)) {
							m_subnet.SetCidrSubnet(cidrAddr);
						} else { // Return without closing the window for the user to acknowledge the large subnet warning
							return;
						}
						break;
					case 3: // Network Mask Handling
						SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.GetMaskSubnet(this.NetworkMaskBox.Text, this.NetworkAddBox.Text, out start, out end);
						numAddresses = SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.CalculateNumAddresses(start, end);
						if (ConfirmAddressCount(numAddresses)) {
							m_subnet.SetMaskSubnet(this.NetworkMaskBox.Text, this.NetworkAddBox.Text);
						} else { // Return without closing the window for the user to acknowledge the large subnet warning
							return;
						}
						break;
					case 4: // Wildcard Handling
						// Wildcard text is parsed with the single-address parser, which yields a
						// start and end, so a pattern can cover many addresses and is counted like
						// a range.
						SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.GetSingleAddress(this.WildcardBox.Text, out start, out end);
						numAddresses = SELLELIN.valreNo.EditModel.ManagerObjects.Subnet.CalculateNumAddresses(start, end);
						if (ConfirmAddressCount(numAddresses)) {
							m_subnet.SetSingleAddress(this.WildcardBox.Text);
						} else { // Return without closing the window for the user to acknowledge the large subnet warning
							return;
						}
						break;
				}
			} catch (Exception ex) {
				App.ShowMessageBox(ex.Message, "Invalid Address Configuration", MessageBoxButton.OK, MessageBoxImage.Warning,
					MessageBoxResult.OK);
				return;
			}

			// Close the window and raise the event
			m_subnet.DisplayName = displayName.IsChecked.Value;
			if (m_host != null) { m_host.Close(); }
			RaiseEvent(new RoutedEventArgs(ChangesAcceptedEvent, this));
		}

		/// <summary>
		/// Returns true at once for counts below 4000, so 3999 passes silently while 4000 prompts;
		/// the dialog defaults to No, and only Yes continues.
		/// </summary>
		private bool ConfirmAddressCount(long addresses) {
			if (addresses >= 4000) {
				// Warn the user that a large number of addresses will be scanned
				MessageBoxResult result = App.ShowMessageBox("This subnet contains a large number of addresses. Scanning this" + Environment.NewLine +
					"subnet could take a long time and will cause a lot of network traffic." + Environment.NewLine + Environment.NewLine +
					"Do you want to continue?", "Large Subnet Warning", MessageBoxButton.YesNo,
					MessageBoxImage.Asterisk, MessageBoxResult.No);
				return (result == MessageBoxResult.Yes);
			}
			return true;
		}

		/// <summary>
		/// Leaves the subnet object unmodified and only drops the reference to it.
		/// </summary>
		public void CancelChanges() {
			m_subnet = null;
			if (m_host != null) { m_host.Close(); }
			RaiseEvent(new RoutedEventArgs(ChangesCanceledEvent, this));
		}

		public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host {
			set { m_host = value; }
			get { return m_host; }
		}

		/// <summary>
		/// Enter accepts and Escape cancels, the same as the OK and Cancel buttons.
		/// </summary>
		private void subnetControl_KeyDown(object sender, KeyEventArgs e) {
			switch (e.Key) {
				case Key.Enter:
					AcceptChanges();
					break;
				case Key.Escape:
					CancelChanges();
					break;
			}
		}

		/// <summary>
		/// Opens the subnet settings help topic, and records an audit log entry of the access only
		/// while the current appliance is connected.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
			SELLELIN.HelpInterface.Help.ShowContextHelp(App.MainWindow, SELLELIN.HelpInterface.ContextIDs.Subnet_Settings);
			if (App.CurAppliance.IsConnected) {
			// The log command is stamped with the current configuration version and passed to the
			// appliance's edit handler on this control's dispatcher.
			string auditHdr = "Help Page: Subnet Settings, accessed from Subnet Settings page";
			// Create command and log message, using header that has been built above
					SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand logcmd = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(((SELLELIN.valreNo.EditModel.Config)App.CurAppliance.Config).ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, auditHdr);
					// Execute the comand
					App.CurAppliance.EditHandler.ExecuteCommand(logcmd, null, this.Dispatcher, null);
		}
}
}
}
