/*
 * A pane dialog for advanced trigger settings, bound through DataContext to the Trigger given to
 * Settings. OK, by button or Return, is accepted only when the execution overrun timer's binding
 * has no validation error; otherwise the box is selected and focused and the error shown.
 * ChangesAccepted is null until OK succeeds or Cancel is pressed, then true or false, and the host
 * pane is closed if set. ContextHelp_Executed opens help for HelpContextID and logs a system
 * message naming the page.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Controls;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class AdvTrigControl : UserControl, IPaneContent
	{
		/// <summary>
		/// Null is ignored so the existing trigger and DataContext are kept.
		/// </summary>
		public SELLELIN.valreNo.EditModel.Trigger Settings
		{
			get
			{
				return m_trigger;
			}
			set
			{
				if (value != null)
				{
					DataContext = value;
					m_trigger = value;
				}
			}
		}


		#region IPaneContent Members

		public AdvTrigControl()
		{
			InitializeComponent();
		}

		public bool? ChangesAccepted
		{
			get
			{
				return m_result;
			}
		}

		public ViewPane Host
		{
			get;
			set;
		}

		#endregion
		#region UserControl events

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			exeOverrunTimer.Focus();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			OnOK();
		}

		private void OnOK()
		{
			// Relies on exeOverrunTimer's Text being bound in the XAML; HasError reflects the last
			// failed validation of that binding.
			BindingExpression timeoutBinding = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
			if (timeoutBinding.HasError)
			{
				exeOverrunTimer.SelectAll();
				exeOverrunTimer.Focus();
				InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + 
					timeoutBinding.ValidationError.ErrorContent.ToString());
			}
			else
			{
				// Set before closing so ChangesAccepted reads true once the pane is gone.
				m_result = true;
				if (Host != null)
					Host.Close();
			}
		}
		/// <summary>
		/// Focusing OK before OnOK lets a LostFocus-triggered binding push the typed text, so
		/// validation runs first.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				OK.Focus();
				OnOK();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		#endregion
		#region Private data members

		private bool? m_result;
		private SELLELIN.valreNo.EditModel.Trigger m_trigger;
		#endregion

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			m_result = false;
			if (Host != null)
				Host.Close();
		}

		/// <summary>
		/// Cancel stays enabled so the pane can still be closed while read-only.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return m_readonly;
			}
			set
			{
				m_readonly = value;
				exeOverrunTimer.IsEnabled = !m_readonly;
				OK.IsEnabled = !m_readonly;
			}
		}
		bool m_readonly;

		/// <summary>
		/// Unlisted IDs log the default overview text; for example, ID 58 logs the TCP/IP trigger
		/// page. The text is sent as a system log edit command with the current config version.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			string helpCommandParamlist = "Help Page: ATM Overview, accessed from ATM Overview";
			SELLELIN.HelpInterface.Help.ShowContextHelp(SELLELIN.valreNo.ConfigTool.AppContainer.configWindow, this.HelpContextID);
			switch (HelpContextID)
			{
				case 7:
					helpCommandParamlist = "Help Page: JMS Trigger, accessed from JMS Trigger Advanced Control page";
					break;
				case 75:
					helpCommandParamlist = "Help Page: WMQ Trigger, accessed from WMQ Trigger Advanced Control page";
					break;
				case 117:
					helpCommandParamlist = "Help Page: MQTT Trigger, accessed from MQTT Trigger Advanced Control page";
					break;
				case 101:
					helpCommandParamlist = "Help Page: MSMQ Trigger, accessed from MSMQ Trigger Advanced Control page";
					break;
				case 58:
					helpCommandParamlist = "Help Page: TCP/IP Trigger, accessed from TCP Trigger Advanced Control page";
					break;
				case 103:
					helpCommandParamlist = "Help Page: Web Service Trigger, accessed from WS Trigger Advanced Control page";
					break;
				case 110:
					helpCommandParamlist = "Help Page: REST Web Service Trigger, accessed from RESTWS Trigger Advanced Control page";
					break;
				case 63:
					helpCommandParamlist = "Help Page: Email Trigger, accessed from Email Trigger Advanced Control page";
					break;
				case 66:
					helpCommandParamlist = "Help Page: FTP Trigger, accessed from FTP Trigger Advanced Control page";
					break;
			}

			Command cmd = new LogMessageEditCommand(SELLELIN.valreNo.ConfigTool.AppContainer.Config.ConfigVersion, LogType.SYSTEM, helpCommandParamlist);
			SELLELIN.valreNo.ConfigTool.AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, this.Dispatcher, null);
		}
		/// <summary>
		/// Must be set by the creator; the default 0 matches no case.
		/// </summary>
		public int HelpContextID;
	}
}
