/*
 * A dialog pane for a JMS trigger's advanced settings (polling rate, message selector and
 * execution overrun timer), whose DataContext is the JMSTrigger passed in through Settings. OK,
 * triggered by the button or the Return key, validates the polling rate text and the overrun timer
 * binding, then records acceptance and closes the host pane. Cancel records rejection and closes
 * the pane. ChangesAccepted stays null until one of those two paths sets it. The selector checkbox
 * clears the trigger's expression and restores it from a saved copy.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls;
using System.Windows.Data;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	/// <summary>
	/// Interaction logic for JMSAdvTrigControl.xaml
	/// </summary>
	public partial class JMSAdvTrigControl : UserControl, IPaneContent
    {
        /// <summary>
        /// Stays null until OK validates successfully or Cancel is pressed.
        /// </summary>
        private bool? m_result = null;
        private JMSTrigger m_trigger = null;
        /// <summary>
        /// Holds the selector text saved when the selector was turned off, so that turning it back
        /// on can restore it; it is null until the first uncheck.
        /// </summary>
        private string oldExpression;
		private bool m_readonly = false;

        public JMSAdvTrigControl()
        {
            InitializeComponent();
        }

        #region Properties

        public JMSTrigger Settings
        {
            set
            {
                // A null value is ignored, so the previous trigger and DataContext remain in
                // place.
                if (value != null)
                {
                    DataContext = value;
                    m_trigger = value;

                    // Changing IsChecked raises the Checked or Unchecked handler, and both read
                    // m_trigger, which is why m_trigger is assigned before this line.
                    enableSelector.IsChecked = !string.IsNullOrEmpty(m_trigger.SelectorExpression);
                }
            }
            get
            {
                return m_trigger;
            }
        }

        public bool? ChangesAccepted
        {
            get
            {
                return m_result;
            }
        }

        #endregion

        #region IPaneContent Members

        public ViewPane Host { get; set; }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // set the focus to the polling rate
            this.PollRateControl.Focus();
            this.PollRateControl.SelectAll();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return acts as OK from anywhere in the pane. Moving focus to the OK button first
            // lets text box bindings that update on lost focus push their values before validation
            // runs.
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

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        private void OnOK()
        {
            int value = 0;
            
            // validate the polling rate field
            if (!int.TryParse(this.PollRateControl.Text, out value))
            {
                InterfaceControls.Util.ShowMessageBox("Polling rate must be an integer value.");
                this.PollRateControl.Focus();

                return;
            }
            else if (value < 0)
            {
                InterfaceControls.Util.ShowMessageBox("Polling rate must be greater than or equal to 0.");
                this.PollRateControl.Focus();

                return;
            }

			// The overrun timer is checked through its binding's error state, so its rule lives in
			// that binding, whereas the polling rate is checked only from its text.
			BindingExpression be = this.exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
			if (be.HasError)
			{
				this.exeOverrunTimer.SelectAll();
				this.exeOverrunTimer.Focus();

				InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n"
					+ be.ValidationError.ErrorContent.ToString());
				return;
			}

			// indicate that the changes have been accepted
			m_result = true;

			// With no Host, only m_result changes and the pane stays open.
			if (this.Host != null)
            	this.Host.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // indicate that the changes have been rejected
            m_result = false;

			// close the pane
			if (this.Host != null)
            	this.Host.Close();
        }

        private void enableSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            // The current text is saved before clearing, and an empty expression is what Settings
            // reads as the selector being off.
            oldExpression = ExpressionBox.Text;
            ExpressionBox.Text = "";
            m_trigger.SelectorExpression = "";
        }

        private void enableSelector_Checked(object sender, RoutedEventArgs e)
        {
            // On the first check with nothing saved, the expression stays as it is.
            if (oldExpression != null)
            {
                ExpressionBox.Text = oldExpression;
                m_trigger.SelectorExpression = oldExpression;
            }
        }

        #endregion
		
		#region IPaneContent Members

		public bool ReadOnly 
		{ 
			get { return m_readonly; }
			set
			{
				m_readonly = value;

                // Cancel is not touched here, so a read-only pane can still be dismissed through
                // it.
                PollRateControl.IsEnabled = !m_readonly;
                SelectorBox.IsEnabled = !m_readonly;
                exeOverrunTimer.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
			}
		}

		#endregion

		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.JMS_Trigger);		// ContextHelpID for JMS Trigger

			// log the opening of the help page
			string logMsg = "Help Page: JMS Trigger, accessed from JMS Trigger Advanced Settings page";
			// Each help access is recorded as an audit log entry, sent through the appliance's
			// edit handler.
			LogMessageEditCommand logMsgCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion,
				LogType.AUDIT, logMsg);
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(logMsgCmd, null, Dispatcher, null);
		}
						 
    }
}
