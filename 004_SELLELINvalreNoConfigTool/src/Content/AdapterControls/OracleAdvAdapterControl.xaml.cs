/*
 * Serves as the content of an Oracle advanced-settings pane hosted in a ViewPane. It binds the
 * OracleAdapter given as Settings and records whether the user accepted (true), cancelled (false)
 * or neither (null). OK, Cancel and the Return key set that result and close Host, so a Closed
 * handler can then read ChangesAccepted and Settings. ReadOnly disables the extras field and OK
 * but leaves Cancel usable. The help command opens a context help page and logs the access as a
 * system log edit command.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Help = SELLELIN.HelpInterface.Help;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class OracleAdvAdapterControl : UserControl, IPaneContent
    {
        // Data members
        private bool? m_result;
        private OracleAdapter m_adapter = null;
        /// <summary>
        /// Set by the caller; this control's own help command uses a fixed context ID instead.
        /// </summary>
        public int HelpContextID = 0;
        private bool m_readonly;

        public OracleAdapter Settings
        {
            get { return m_adapter; }
            set
            {
                // Null is ignored, so the previous adapter and DataContext stay in place.
                if (value != null)
                {
                    DataContext = value;
                    m_adapter = value;
                }
            }
        }

        public OracleAdvAdapterControl()
        {
            InitializeComponent();
        }

        public bool? ChangesAccepted
        {
            get { return m_result; }
        }

        public ViewPane Host { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the only editable field as soon as the pane loads.
            ConnectionStringExtras.Focus();
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }
        private void OnOK()
        {
            m_result = true;
            if (Host != null)
            {
                Host.Close();
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return accepts from anywhere in the control: focus moves to OK first, then the key
            // is marked handled so the base class does not see it.
            if (e.Key == Key.Return)
            {
                OK.Focus();
                OnOK();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel records false, so the caller keeps its own adapter values.
            m_result = false;
            if (Host != null)
            {
                Host.Close();
            }
        }
        public bool ReadOnly
        {
            get { return m_readonly; }
            set
            {
                m_readonly = value;
                // Touches named XAML elements, so it must be set after InitializeComponent has
                // run.
                ConnectionStringExtras.IsEnabled = !m_readonly;
                OK.IsEnabled = !m_readonly;
            } 
        }
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Oracle_Adapter_Advanced);
            string description = "Help Page: Oracle Adapter Advanced Settings, accessed from Oracle Adapter Advanced Settings page";

            // Records the help access as a SYSTEM log entry tagged with the current config
            // version, executed through the appliance's edit handler.
            LogMessageEditCommand entry = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, description);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(entry, null, this.Dispatcher, null);
        }
    }
}
