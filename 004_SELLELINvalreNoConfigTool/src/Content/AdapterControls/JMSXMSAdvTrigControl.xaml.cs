/*
 * Pane content for the advanced settings of a JMS XMS trigger: polling rate, selector expression
 * and execution overrun timer. The opener assigns Host and Settings; Settings becomes the
 * DataContext and sets the selector checkbox. OK, or the Return key, validates the fields, sets
 * ChangesAccepted to true and closes Host. Cancel sets it to false and closes Host. The opener
 * reads ChangesAccepted and Settings once Host has closed. Unchecking the selector clears the
 * expression and keeps it so that checking again restores it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class JMSXMSAdvTrigControl : UserControl, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
    {
        public JMSXMSAdvTrigControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null until OK or Cancel, and not reset when Settings is assigned again.
        /// </summary>
        private bool? m_result;
        private SELLELIN.valreNo.EditModel.JMSXMSTrigger m_trigger;
        /// <summary>
        /// Holds the expression removed by the last uncheck.
        /// </summary>
        private string oldExpression;
        private bool m_readonly;

        public SELLELIN.valreNo.EditModel.JMSXMSTrigger Settings
        {
            get { return m_trigger; }
            set
            {
                // A null value is ignored and the previous settings stay in place.
                if (value != null)
                {
                    this.DataContext = value;
                    m_trigger = value;
                    // Changing IsChecked here raises the Checked or Unchecked handler below if the
                    // value differs.
                    enableSelector.IsChecked = !string.IsNullOrEmpty(m_trigger.SelectorExpression);
                }
            }
        }

        public bool? ChangesAccepted
        {
            get { return m_result; }
        }

        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // focus on the polling rate textbox when loaded
            this.PollRateControl.Focus();
            this.PollRateControl.SelectAll();
        }

        /// <summary>
        /// Keyboard handler
        /// </summary>
        /// <param name="e">Event arguments, used to determine if a valid key for this handler was used</param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // if return was clicked, the same as clicking OK
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Moving focus to OK first takes it off the text box being edited, so a binding
                // that updates on lost focus can push its value before OnOK checks it.
                OK.Focus();
                OnOK();

                // Marked handled so the Return key goes no further.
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
            int result;
            System.Windows.Data.BindingExpression be;

            // The rate must parse as a whole number; "abc" or "1.5" is rejected, and 0 is allowed
            // by the next check.
            if (!int.TryParse(PollRateControl.Text, out result))
            {
                SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Polling rate must be an integer value.");
                PollRateControl.Focus();
                return;
            }
            if (result < 0)
            {
                SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Polling rate must be greater than or equal to 0.");
                PollRateControl.Focus();
                return;
            }

            // The overrun timer's validity comes from its binding's error state, and the binding's
            // message is shown.
            be = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                exeOverrunTimer.SelectAll();
                exeOverrunTimer.Focus();
                SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n"
                    + be.ValidationError.ErrorContent.ToString());
                return;
            }

            // Set only after every check has passed.
            m_result = true;
            if (Host != null)
            {
                Host.Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;
            if (Host != null)
            {
                Host.Close();
            }
        }

        private void enableSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            oldExpression = ExpressionBox.Text;
            ExpressionBox.Text = "";
            m_trigger.SelectorExpression = "";
        }

        private void enableSelector_Checked(object sender, RoutedEventArgs e)
        {
            // oldExpression is null until the first uncheck, so checking before that leaves the
            // expression as it is.
            if (oldExpression != null)
            {
                ExpressionBox.Text = oldExpression;
                m_trigger.SelectorExpression = oldExpression;
            }
        }
        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;
                // Disable all controls on this content if read only
                this.PollRateControl.IsEnabled = !m_readonly;
                this.SelectorBox.IsEnabled = !m_readonly;
                this.exeOverrunTimer.IsEnabled = !m_readonly;
                // The OK button is disabled as well; Cancel stays enabled.
                this.OK.IsEnabled = !m_readonly;
            }
        }

        #region Context Help methods
        /// <summary>
        /// Opens the JMS trigger help page and logs the access as a SYSTEM log edit command.
        /// </summary>
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.JMS_Trigger);
            string logEvent = "Help Page: JMS Trigger, accessed from JMSXMS Trigger Advanced Settings page";
            SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand cmd = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion,
                EditModel.LogType.SYSTEM, logEvent);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, this.Dispatcher, null);
        }

        #endregion
    }
}
