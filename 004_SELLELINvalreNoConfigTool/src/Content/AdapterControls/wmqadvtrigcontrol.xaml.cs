/*
 * Presents advanced settings for a WMQ trigger and reports whether the user accepted them.
 * Assigning Settings makes the trigger the DataContext, so the controls' bindings resolve against
 * that object. Clicking OK and pressing Enter both go through OnOK. OnOK checks the poll rate and
 * the overrun timer, then records acceptance and closes the hosting pane; Cancel_Click records
 * rejection and closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
        public partial class WMQAdvTrigControl : UserControl, Controls.ViewPaneLibrary.IPaneContent
        {
                #region Fields

                /// <summary>
                /// Null until OK succeeds or Cancel is clicked; read through ChangesAccepted.
                /// </summary>
                private Nullable<bool> m_result;

                private bool m_readonly;

                #endregion

                #region Data

            private WMQTrigger m_trigger;
            /// <summary>
            /// Settings about the WMQ trigger being edited.
            /// </summary>
            public WMQTrigger Settings
            {

                get {
                    return m_trigger;
                  }

                // A null assignment is ignored, keeping both the previous trigger and the
                // DataContext.
                set {
                    if (value != null)
                    {
                         this.DataContext = value;
                         m_trigger = value;
                    }
                }
            }



            #endregion

            #region Constructor

            public WMQAdvTrigControl()
            {
                InitializeComponent();
            }

            #endregion

            #region Properties
            public Nullable<bool> ChangesAccepted
            {
                get { return m_result; }
            }
            #endregion

            #region Event handler routines

            /// <summary>
            /// Starts with the poll rate box focused and its text selected.
            /// </summary>
            private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
                PollRateControl.Focus();
                PollRateControl.SelectAll();
            }

            /// <summary>
            /// Enter anywhere in the control takes the same path as clicking OK and is marked
            /// handled so it goes no further; all other keys go to the base handler.
            /// </summary>
            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.Return)
                {
                    OK.Focus(); // force focus onto OK button and thus trigger validation binding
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
            /// <summary>
            /// Each failure shows a message, refocuses the field and returns without setting
            /// m_result or closing the pane.
            /// </summary>
            private void OnOK()
            {
                int newPollRate;
                // The text must parse as an int: 0 or 30 pass, -1 is rejected as negative, and
                // 1.5, a blank box or a value beyond int range are rejected as not being integers.
                if (int.TryParse(PollRateControl.Text, out newPollRate))
                {
                    if (newPollRate < 0)
                    {
                        PollRateControl.Focus();
                        AppContainer.ShowMessageBox("Poll rate must be greater than or equal to 0", "Error");
                        return;
                    }
                }
                else
                {
                    PollRateControl.Focus();
                    AppContainer.ShowMessageBox("Poll rate must be an integer value", "Error");
                    return;
                }
                // Relies on the binding's validation state for the overrun timer text.
                BindingExpression bExeOverrunTimer = exeOverrunTimer.GetBindingExpression(TextBox.TextProperty);
                if (bExeOverrunTimer.HasError)
                {
                    exeOverrunTimer.SelectAll();
                    exeOverrunTimer.Focus();
                    SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + bExeOverrunTimer.ValidationError.ErrorContent.ToString());
                    return;
                }
                // Closing the host raises its Closed event, where an owner can read
                // ChangesAccepted.
                m_result = true;
                if (Host != null)
                        Host.Close();
                }

                private void Cancel_Click(object sender, RoutedEventArgs e)
                {
                m_result = false;
                if (Host != null)
                        Host.Close();
                }

                #endregion

                #region IPaneContent Implementation

                /// <summary>
                /// If true, all user input controls are disabled.
                /// </summary>
                public bool ReadOnly
                {
                    get { return m_readonly; }
                    set
                    {
                        // OK is disabled along with the inputs, but Cancel is not, so a read-only
                        // pane can still be dismissed.
                        m_readonly = value;
                        PollRateControl.IsEnabled = !m_readonly;
                        CorrelationIdControl.IsEnabled = !m_readonly;
                        exeOverrunTimer.IsEnabled = !m_readonly;
                        OK.IsEnabled = !m_readonly;
                    }
                }
                public Controls.ViewPaneLibrary.ViewPane Host { get; set; }

                #endregion

                /// <summary>
                /// Opens the WMQ trigger help topic and logs a SYSTEM-type message through the
                /// current appliance's edit handler.
                /// </summary>
                public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
                {
                    HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.WMQ_Trigger);

                    string description = "Help Page: WMQ Trigger, accessed from WMQ Trigger Advanced Settings page";
                    SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand emec = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(AppContainer.Config.ConfigVersion, SELLELIN.valreNo.EditModel.LogType.SYSTEM, description);
                        AppContainer.CurAppliance.EditHandler.ExecuteCommand(emec, null, Dispatcher, null);
                }
        }
}
