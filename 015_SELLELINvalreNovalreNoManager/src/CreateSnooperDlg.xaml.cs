/*
 * Collects a snooper name, destination IP and port in a pane and hands them on through the
 * SnooperCreated event. InitializeContent binds a new SnoopServerInfo as the DataContext, and
 * binding validation on the name and port boxes decides whether AcceptChanges goes ahead. OK,
 * Enter, Cancel, Escape and closing the host pane all lead to AcceptChanges or CancelChanges, and
 * both close the host. The help command also records an audit log entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.valreNoManager
{
	/// <summary>
	/// Holds the values as the user entered them, with the port already parsed to an int.
	/// </summary>
	public class SnooperCreatedEventArgs : EventArgs
	{
		public string snooperName;
		public string destIP;
		public int destPort;

		public SnooperCreatedEventArgs(string snooperName, string destIP, int destPort)
		{
			this.snooperName = snooperName;
			this.destIP = destIP;
			this.destPort = destPort;
		}
	}

	/// <summary>
	/// Interaction logic for CreateSnooperDlg.xaml
	/// </summary>
	public partial class CreateSnooperDlg : UserControl, IPaneContent
	{
		public event System.EventHandler<SnooperCreatedEventArgs> SnooperCreated;

		private ViewPane m_host;

		private SnoopServerInfo info;
		public CreateSnooperDlg()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.SnooperName.Focus();
		}

		/// <summary>
		/// Binds a fresh SnoopServerInfo, so any earlier entries are discarded.
		/// </summary>
		public void InitializeContent()
		{
			this.info = new SnoopServerInfo("", 0, "", 5000);
			this.DataContext = info;
		}
		public void AcceptChanges()
		{
			BindingExpression snooperBinding = this.SnooperName.GetBindingExpression(TextBox.TextProperty);
			// Name errors are checked before port errors. Only the first error found is shown and
			// focused, and the pane stays open.
			if (snooperBinding.HasError)
			{
				this.SnooperName.SelectAll();
				this.SnooperName.Focus();
				App.ShowMessageBox(snooperBinding.ValidationError.ErrorContent.ToString(),
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				return;
			}

			BindingExpression portBinding = this.DestinationPort.GetBindingExpression(TextBox.TextProperty);
			if (portBinding.HasError)
			{
				this.DestinationPort.SelectAll();
				this.DestinationPort.Focus();
				App.ShowMessageBox(portBinding.ValidationError.ErrorContent.ToString(),
					"Error",
					MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				return;
			}

			// The host closes before the event fires, so handlers run after the pane is gone.
			if (m_host != null)
				m_host.Close();

			if(SnooperCreated != null)
			{
				int portNum;
				// Validation has passed; if the text still fails to parse, portNum stays 0.
				int.TryParse(this.DestinationPort.Text, out portNum);
                SnooperCreated(this, new SnooperCreatedEventArgs(this.SnooperName.Text, this.DestinationIP.Text, portNum));
			}
		}

		public void CancelChanges()
		{
			if (m_host != null)
				m_host.Close();
		}
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			AcceptChanges();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			CancelChanges();
		}

		#region IPaneContent Members

		public ViewPane Host
		{
			get { return m_host; }
			set
			{
				// Moves the Closed subscription from the old host to the new one, so only closing
				// the current host triggers CancelChanges.
				if (m_host != value)
				{
					if (m_host != null)
						m_host.Closed -= new RoutedEventHandler(host_Closed);
					m_host = value;
					if (value != null)
						value.Closed += new RoutedEventHandler(host_Closed);
				}
			}
		}

		private void host_Closed(object sender, RoutedEventArgs e)
		{
			CancelChanges();
		}

		#endregion

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Enter and Escape are handled here and marked Handled; other keys go to the base
				// handling.
				case Key.Return:
					AcceptChanges();
					e.Handled = true;
					break;
				case Key.Escape:
					CancelChanges();
					e.Handled = true;
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Help.ShowContextHelp(App.MainWindow, ContextIDs.Creating_a_Network_Snooper);

			// Log the help interaction
			string helpMsg = "Help Page: Creating a Network Snooper, accessed from Create Snooper Dialog";
			// The audit entry carries the current config version and is run through the
			// appliance's edit handler with no completion callback.
			LogMessageEditCommand editCmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion,
								          SELLELIN.valreNo.EditModel.LogType.AUDIT, helpMsg);
				          
			App.CurAppliance.EditHandler.ExecuteCommand(editCmd, null, this.Dispatcher, null);
		}
	}
}
