/*
 * A pane dialog for PLC trigger settings, bound through DataContext to the PLCTrigger given to
 * Settings. It has two overrun timer fields, which OK validates in turn. ChangesAccepted is true
 * only when both bindings are error-free, false after Cancel, and null before either. The host
 * pane is closed if set. Help always opens the same fixed context page and logs a fixed system
 * message.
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
	public partial class PLCAdvTrigControl : UserControl, IPaneContent
	{
		public PLCTrigger Settings
		{
			get
			{
				return m_trigger;
			}
			// Null is ignored, keeping the previous trigger and DataContext.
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

		public PLCAdvTrigControl()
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
			scanOverrunTimer.Focus();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			OnOK();
		}

		/// <summary>
		/// The scan timer is checked first; if it has an error, the execution timer is not
		/// examined, so only one message appears per attempt. Both Text properties must be bound in
		/// the XAML for the binding expressions to exist.
		/// </summary>
		private void OnOK()
		{
			BindingExpression timeoutBinding = scanOverrunTimer.GetBindingExpression(TextBox.TextProperty);
			if (timeoutBinding.HasError)
			{
				scanOverrunTimer.SelectAll();
				scanOverrunTimer.Focus();
				InterfaceControls.Util.ShowMessageBox("Scan overrun timer field contains an invalid value\n" + 
					timeoutBinding.ValidationError.ErrorContent.ToString());
			}
			else
			{
				timeoutBinding = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
				if (timeoutBinding.HasError)
				{
					exeOverrunTimer.SelectAll();
					exeOverrunTimer.Focus();
					InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + 
						timeoutBinding.ValidationError.ErrorContent.ToString());
				}
				else
				{
					// Reached only when both fields are valid; set before closing so callers see
					// true.
					m_result = true;
					if (Host != null)
						Host.Close();
				}
			}
		}
		/// <summary>
		/// Focusing OK first lets a LostFocus-triggered binding commit the focused field before the
		/// checks.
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
		private PLCTrigger m_trigger;
		#endregion

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			m_result = false;
			if (Host != null)
				Host.Close();
		}

		/// <summary>
		/// Both timer fields and OK are disabled; Cancel remains usable.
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
				scanOverrunTimer.IsEnabled = !m_readonly;
				exeOverrunTimer.IsEnabled = !m_readonly;
				OK.IsEnabled = !m_readonly;
			}
		}
		bool m_readonly;

		/// <summary>
		/// Unlike the other advanced panes, no HelpContextID field is consulted; the context ID and
		/// log text are fixed.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(SELLELIN.valreNo.ConfigTool.AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Automation_Trigger);

			string helpCommandParamlist = "Help Page: Automation Trigger, accessed from Automation Advanced Trigger Control";

			Command cmd = new LogMessageEditCommand(SELLELIN.valreNo.ConfigTool.AppContainer.Config.ConfigVersion, LogType.SYSTEM, helpCommandParamlist);
			SELLELIN.valreNo.ConfigTool.AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, this.Dispatcher, null);
		}
	}
}
