/*
 * Edits the advanced settings of a JMS AMQ trigger, which are its polling rate, selector
 * expression and execution overrun timer. Settings makes the given trigger the DataContext, so the
 * XAML bindings edit that object directly, and the selector checkbox handlers blank or restore its
 * SelectorExpression. OK and the Enter key run OnOK, which checks the poll rate text and the
 * overrun timer binding before it sets the result to true and closes the host. Cancel sets the
 * result to false. The owning control reads ChangesAccepted once the host pane closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SharedUtility = SELLELIN.valreNo.InterfaceControls.Util;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSAMQAdvTrigControl.xaml
    /// </summary>
    public partial class JMSAMQAdvTrigControl : UserControl, IPaneContent
    {
        /// <summary>
        /// Stays null until OK passes validation or Cancel is pressed.
        /// </summary>
        private bool? m_result = null;
        private JMSAMQTrigger m_trigger;
        /// <summary>
        /// Holds the selector text saved when the checkbox is unchecked, so that checking it again
        /// can restore that text. It is null before the first uncheck.
        /// </summary>
        private String oldExpression;
        private bool m_readonly = false;
        #region Constructor
        public JMSAMQAdvTrigControl()
        {
            InitializeComponent();
        }
        public JMSAMQTrigger Settings
        {
            get
            {
                return m_trigger;
            }
            set
            {
                // A null value is ignored, and the previously set trigger stays in place.
                if (value != null)
                {
                    DataContext = value;
                    m_trigger = value;
                    // m_trigger must be assigned first, because changing IsChecked here raises the
                    // Checked or Unchecked handler, and those handlers write to m_trigger.
                    enableSelector.IsChecked = !String.IsNullOrEmpty(m_trigger.SelectorExpression);
                }
            }
        }
        #endregion
        #region IPaneContent Members
        public bool? ChangesAccepted
        {
            get
            {
                return m_result;
            }
        }
        public ViewPane Host { get; set; }
        #endregion
        #region Event Handlers
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all of the text means the first keystroke replaces the current polling
            // rate.
            PollRateControl.Focus();
            PollRateControl.SelectAll();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter anywhere in the control acts as OK. Moving focus to the OK button first takes
            // focus away from the text box being edited before OnOK reads the fields. Marking the
            // event handled stops the key from being processed further.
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
            int value;
            // The poll rate is checked from the raw text and is not stored here. For example,
            // "abc" fails to parse, "-5" parses but is rejected below, and "0" is accepted.
            if (!int.TryParse(PollRateControl.Text, out value))
            {
                SharedUtility.ShowMessageBox("Polling rate must be an integer value.");
                PollRateControl.Focus();
                return;
            }
            if (value < 0)
            {
                SharedUtility.ShowMessageBox("Polling rate must be greater than or equal to 0.");
                PollRateControl.Focus();
                return;
            }
            // The overrun timer is checked through its binding's validation state rather than by
            // parsing. The message shows that binding's validation error content.
            BindingExpression expression = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
            if (expression.HasError)
            {
                exeOverrunTimer.SelectAll();
                exeOverrunTimer.Focus();
                SharedUtility.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + expression.ValidationError.ErrorContent.ToString());
                return;
            }
            // This point is reached only when both fields pass their checks.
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
        #endregion
        private void enableSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            // The current text is saved so that re-checking the box can put it back. Both the text
            // box and the trigger are then cleared.
            oldExpression = ExpressionBox.Text;
            ExpressionBox.Text = "";
            m_trigger.SelectorExpression = "";
        }

        private void enableSelector_Checked(object sender, RoutedEventArgs e)
        {
            // The saved text is restored only if there is some. A check made before any uncheck
            // leaves the fields as they are.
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

                // Read-only mode disables the inputs and OK. Cancel is not touched here, so the
                // pane can still be dismissed.
                PollRateControl.IsEnabled = !m_readonly;
                SelectorBox.IsEnabled = !m_readonly;
                exeOverrunTimer.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
            }
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the trigger help page, then logs the access by running a log edit command
            // through the current appliance's edit handler on this control's dispatcher.
            Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.JMS_Trigger);
            //log to the data logger
            string helpLink = "Help Page: JMS Trigger, accessed from JMSAMQ Trigger Advanced Settings page";
            LogMessageEditCommand command = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, helpLink);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(command, null, Dispatcher);
        }
    }
}
