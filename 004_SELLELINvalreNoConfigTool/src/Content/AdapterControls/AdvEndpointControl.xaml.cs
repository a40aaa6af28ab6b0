/*
 * A pane dialog for advanced endpoint settings, bound through DataContext to the Endpoint given to
 * Settings. OK, by button or by the Return key, is accepted only when the overrun timer text box's
 * binding reports no validation error. Otherwise the box is selected and focused and the error is
 * shown. ChangesAccepted is null until OK succeeds or Cancel is pressed, then true or false, and
 * the host pane is closed if one is set. ContextHelp_Executed opens help for HelpContextID and
 * logs a system message naming the page, chosen from a table of known IDs.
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
	public partial class AdvEndpointControl : UserControl, IPaneContent
	{
		/// <summary>
		/// A null assignment is ignored, so the previous endpoint and DataContext stay in place.
		/// </summary>
		public Endpoint Settings
		{
			get
			{
				return m_endpoint;
			}
			set
			{
				if (value != null)
				{
					DataContext = value;
					m_endpoint = value;
				}
			}
		}


		#region IPaneContent Members

		public AdvEndpointControl()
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
			// The Text property of exeOverrunTimer must be data-bound in the XAML for a binding
			// expression to exist. HasError is true when the last validation of that binding
			// failed, so a rejected entry keeps the dialog open.
			BindingExpression timeoutBinding = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
			if (timeoutBinding.HasError)
			{
				exeOverrunTimer.SelectAll();
				exeOverrunTimer.Focus();
				InterfaceControls.Util.ShowMessageBox("Transaction overrun timer field contains an invalid value\n" + 
					timeoutBinding.ValidationError.ErrorContent.ToString());
			}
			else
			{
				// The result is set before closing so a caller reading ChangesAccepted after the
				// pane closes sees true.
				m_result = true;
				if (Host != null)
					Host.Close();
			}
		}
		/// <summary>
		/// Return first moves focus to OK; with TextBox.Text's default LostFocus update trigger,
		/// this pushes the typed text to the source so its validation has run before OnOK checks
		/// HasError.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				OK.Focus();
				OnOK();
				// Marking the key handled stops it routing further after OK has been processed.
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		#endregion
		#region Private data members

		/// <summary>
		/// Stays null until a button or Return decides it, letting callers tell a
		/// closed-without-choice pane from an explicit cancel.
		/// </summary>
		private bool? m_result;
		private Endpoint m_endpoint;
		#endregion

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			m_result = false;
			if (Host != null)
				Host.Close();
		}

		/// <summary>
		/// Cancel is left enabled so a read-only pane can still be dismissed.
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
		/// Help is shown for HelpContextID before the log text is chosen. IDs not listed in the
		/// switch keep the default overview text; for example, ID 57 logs the TCP/IP endpoint page,
		/// while 0 logs the default. The message is then sent as a system log edit command carrying
		/// the current config version.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			string helpCommandParamlist = "Help Page: ATM Overview, accessed from ATM Overview";
			SELLELIN.HelpInterface.Help.ShowContextHelp(SELLELIN.valreNo.ConfigTool.AppContainer.configWindow, this.HelpContextID);
			switch (HelpContextID)
			{
				case 5:
					helpCommandParamlist = "Help Page: Automation Endpoint, accessed from Automation Endpoint Advanced Control page";
					break;
				case 8:
					helpCommandParamlist = "Help Page: JMS Endpoint, accessed from JMS Endpoint Advanced Control page";
					break;
				case 10:
					helpCommandParamlist = "Help Page: MSSQL Endpoint, accessed from MSSQL Endpoint Advanced Control page";
					break;
				case 12:
					helpCommandParamlist = "Help Page: Oracle Endpoint, accessed from Oracle Endpoint Advanced Control page";
					break;
				case 74:
					helpCommandParamlist = "Help Page: WMQ Endpoint, accessed from WMQ Endpoint Advanced Control page";
					break;
				case 116:
					helpCommandParamlist = "Help Page: MQTT Endpoint, accessed from MQTT Endpoint Advanced Control page";
					break;
				case 100:
					helpCommandParamlist = "Help Page: MSMQ Endpoint, accessed from MSMQ Endpoint Advanced Control page";
					break;                    
                case 55:
                    helpCommandParamlist = "Help Page: MySQL Endpoint, accessed from MySQL Endpoint Advanced Control page";
                    break;
                case 144:
                    helpCommandParamlist = "Help Page: PostgreSql Endpoint, accessed from PostgreSql Endpoint Advanced Control page";
                    break;
				case 57:
					helpCommandParamlist = "Help Page: TCP/IP Endpoint, accessed from TCP Endpoint Advanced Control page";
					break;
				case 87:
					helpCommandParamlist = "Help Page: Email Notification Endpoint, accessed from Email Notification Endpoint Advanced Control page";
					break;
				case 106:
					helpCommandParamlist = "Help Page: Web Service Client Endpoint, accessed from WS Endpoint Advanced Control page";
					break;
				case 108:
					helpCommandParamlist = "Help Page: REST Web Service Client Endpoint, accessed from RESTWS Endpoint Advanced Control page";
					break;
                case 60:
                    helpCommandParamlist = "Help Page: DB2 Endpoint, accessed from DB2 Endpoint Advanced Control page";
                    break;
                case 62:
                    helpCommandParamlist = "Help Page: Email Endpoint, accessed from Email Endpoint Advanced Control page";
                    break;
                case 65:
                    helpCommandParamlist = "Help Page: FTP Endpoint, accessed from FTP Endpoint Advanced Control page";
                    break;
                case 68:
                    helpCommandParamlist = "Help Page: Access Excel Endpoint, accessed from Access Excel Endpoint Advanced Control page";
                    break;
            }

			Command cmd = new LogMessageEditCommand(SELLELIN.valreNo.ConfigTool.AppContainer.Config.ConfigVersion, LogType.SYSTEM, helpCommandParamlist);
			SELLELIN.valreNo.ConfigTool.AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, this.Dispatcher, null);
		}
		/// <summary>
		/// Set by whoever creates the control; left at 0 it matches no case and the default log
		/// text is used.
		/// </summary>
		public int HelpContextID;
	}
}
