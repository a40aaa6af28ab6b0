/*
 * Provides a modal dialog that edits a JMSOWLTrigger's polling rate, message selector expression
 * and execution overrun timer through data binding. The owner assigns Settings, opens Host and
 * reads ChangesAccepted when the pane closes. OK, or the Return key, runs hasValidationErrors, and
 * only a clean pass sets the result to true and closes the pane. Cancel sets it to false.
 * Unchecking the selector box stashes the expression in oldExpression, and checking it again
 * restores it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using System.Windows.Data;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Tools;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for JMSOWLAdvTrigControl.xaml
    /// </summary>
    public partial class JMSOWLAdvTrigControl : UserControl, IPaneContent
    {
        private JMSOWLTrigger m_trigger;
        /// <summary>
        /// Holds the last expression cleared by unchecking the selector box, so that re-checking
        /// can bring it back; null until the first uncheck.
        /// </summary>
        private string oldExpression;

        public JMSOWLAdvTrigControl()
        {
            InitializeComponent();
        }

        public JMSOWLTrigger Settings
        {
            set
            {
                // A null value is ignored, so the previously bound trigger stays in place.
                if (value != null)
                {
                    DataContext = value;
                    m_trigger = value;
                    // m_trigger is assigned first, so any Checked or Unchecked handler raised by
                    // this IsChecked change acts on the new trigger. An empty or null expression
                    // leaves the box unchecked.
                    this.enableSelector.IsChecked = !String.IsNullOrEmpty(m_trigger.SelectorExpression);
                }
            }

            get
            {
                return m_trigger;
            }
        }

        /// <summary>
        /// Stays null until OK succeeds (true) or Cancel is pressed (false); callers compare
        /// against true, so null counts as not accepted.
        /// </summary>
        private bool? m_result;
        public bool? ChangesAccepted { get { return m_result; } }

        #region IPaneContent Members

        public ViewPane Host { get; set; }

        #endregion
        #region Event handlers for the buttons


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus and selection start on the polling rate so the user can overwrite it at once.
            PollRateControl.Focus();
            PollRateControl.SelectAll();
        }
        
        /// <summary>
        /// Checks whether there are any validation errors related to the dialog input
        /// </summary> 
        /// <returns>true if any validation errors exist, false otherwise</returns>
        private bool hasValidationErrors()
        {
            int n;
            // The text must parse as an int and be non-negative. For example, "abc" fails the
            // parse, "-5" fails the range check, and "0" passes.
            bool isNumeric = int.TryParse(PollRateControl.Text, out n);
            if (!isNumeric)
            {
                InterfaceControls.Util.ShowMessageBox("Polling rate must be an integer value.");
                PollRateControl.Focus();
                return true;
            }
            else if (n < 0)
            {
                InterfaceControls.Util.ShowMessageBox("Polling rate must be greater than or equal to 0.");
                PollRateControl.Focus();
                return true;
            }
            // The overrun timer is checked through its binding's own validation result rather than
            // by parsing the text here.
            BindingExpression bindingExpression = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression.HasError)
            {
                exeOverrunTimer.SelectAll();
                exeOverrunTimer.Focus();
                InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + bindingExpression.ValidationError.ErrorContent.ToString());
                return true;
            }
            return false;
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return is handled here and not passed to the base. Focus moves to OK first because
            // WPF TextBox bindings commit by default when focus leaves the box, so the latest
            // typed value is in place before validation.
            if (e.Key == Key.Return)
            {
                this.OK.Focus();
                OnOK();
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
        
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        private void OnOK()
        {
            // On failure the dialog stays open and m_result keeps its previous value.
            if (hasValidationErrors())
            {
                return;
            }

            m_result = true;

            // With no host, the result is still recorded but nothing closes.
            if(Host != null)
                Host.Close();
            
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_result = false;

            if (Host != null)
                Host.Close();
        }

        #endregion

        private void enableSelector_Unchecked(object sender, RoutedEventArgs e)
        {
            // The box and the trigger are both cleared, while the text is kept for a later
            // re-check.
            oldExpression = ExpressionBox.Text;
            ExpressionBox.Text = "";
            m_trigger.SelectorExpression = "";
        }

        private void enableSelector_Checked(object sender, RoutedEventArgs e)
        {
            // Before any uncheck oldExpression is null, so checking changes nothing and the
            // current expression stays.
            if (oldExpression != null)
            {
                ExpressionBox.Text = oldExpression;
                m_trigger.SelectorExpression = oldExpression;
            } 
        }

        private bool m_readonly;
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                PollRateControl.IsEnabled = !m_readonly;
                SelectorBox.IsEnabled = !m_readonly;
                exeOverrunTimer.IsEnabled = !m_readonly;
                // OK is disabled in read-only mode, so ChangesAccepted cannot become true there;
                // Cancel stays available to close the dialog.
                OK.IsEnabled = !m_readonly;
            }
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the JMS trigger help page and then records a system log entry for the visit
            // through the appliance's edit handler.
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.JMS_Trigger);
            string message = "Help Page: JMS Trigger, accessed from JMSOWL Trigger Advanced Settings page";
            LogMessageEditCommand logMessageCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, message);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logMessageCmd, null, this.Dispatcher, null);
        }
    }
}
