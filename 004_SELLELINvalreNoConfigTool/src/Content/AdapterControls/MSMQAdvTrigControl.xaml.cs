using System;
using System.Windows;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for AdvTrigControl.xaml
    /// </summary>
    public partial class MSMQAdvTrigControl : System.Windows.Controls.UserControl, IPaneContent
    {
        private Nullable<bool> m_result = null;
        private bool m_readonly = false;
        private MsMqTrigger m_trigger;

        public MsMqTrigger Settings
        {
            get { return m_trigger; }
            set
            {
                // Null is ignored, so the previous trigger and DataContext remain.
                if (value != null)
                {
                    this.DataContext = value;
                    m_trigger = value;
                }
            }
        }
        
        /// <summary>
        /// Constructor for AdvTrigControl class.
        /// </summary>
        public MSMQAdvTrigControl()
        {    
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets ChangesAccepted property.
        /// </summary>
        public Nullable<bool> ChangesAccepted
        {
            get { return m_result; }
        }

        /// <summary>
        /// Gets/Sets Host property.
        /// </summary>
        public ViewPane Host
        {
            get;
            set;
        }

        /// <summary>
        /// Event handler for UserControl Loaded event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.exeOverrunTimer.Focus();
            this.exeOverrunTimer.SelectAll();
        }

        /// <summary>
        /// Event handler for UserControl's keyboard event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter accepts the dialog from any field; it runs even when OK is disabled for
            // read-only mode.
            if (e.Key == Key.Return) // Enter Key
            {
                // Moving focus to OK first commits the text box binding, so the validation check
                // sees the current text.
                this.OK.Focus();
                this.OnOK();
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Event handler for OK Button's Click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnOK();
        }

        /// <summary>
        /// Event handler for OnOK method.
        /// </summary>
        private void OnOK()
        {
            System.Windows.Data.BindingExpression expression;

            expression = exeOverrunTimer.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            // An invalid value keeps the pane open and leaves m_result unchanged.
            if (expression.HasError)
            {
                this.exeOverrunTimer.SelectAll();
                this.exeOverrunTimer.Focus();
                Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + expression.ValidationError.ErrorContent.ToString());
            }
            else
            {
                // Set before Close so the Closed handler sees the accepted result.
                m_result = true;
                if (this.Host != null)
                {
                    this.Host.Close();
                }
            }
        }

        /// <summary>
        /// Event handler for Cancel Button's Click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set before Close so the Closed handler does not copy values back.
            this.m_result = false;
            if (this.Host != null)
            {
                this.Host.Close();
            }
        }

        /// <summary>
        /// Gets / Sets ReadOnly property.
        /// </summary>
        public bool ReadOnly
        {
            get { return this.m_readonly; }
            set
            {
                this.m_readonly = value;
                this.exeOverrunTimer.IsEnabled = !this.m_readonly;
                this.OK.IsEnabled = !this.m_readonly;
            }
        }

        /// <summary>
        /// Event handler for ContextHelp.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.MSMQ_Trigger);

            const string MQT_TRIG_ADV_HELPPAGE = "Help Page: MSMQ Trigger, accessed from MSMQ Trigger Advanced Settings page";

            // Opening the help page is logged to the connected appliance as a notification.
            var helpLog = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, MQT_TRIG_ADV_HELPPAGE);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(helpLog, null, this.Dispatcher, null);
        }
    }
}
