/*
 * Backs a pane for editing advanced MQTT endpoint settings, which are held in plain properties. A
 * caller fills the properties and then calls InitializeContent to copy them into the input
 * controls. The checkbox Checked/Unchecked handlers write checkbox changes back into those
 * properties, while the text boxes depend on their bindings for validation. OK_Click runs its
 * checks in a fixed order and stops at the first failure; only when all pass does it set
 * ChangesAccepted to true and close the host. ReadOnly disables every input and OK, which leaves
 * Cancel as the way out.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
public partial class MqttAdvEndptControl : UserControl, IPaneContent
{
   /// <summary>
   /// Outcome reported through ChangesAccepted: null until a button acts, true after OK passes
   /// every check, false after Cancel.
   /// </summary>
   bool? m_result = null;
   /// <summary>
   /// Mirrors ReadOnly; UserControl_Loaded reads it to pick the initial focus.
   /// </summary>
   bool m_readonly = false;

    private int keepAliveInterval;
    private decimal qualityOfService;
    private bool enableRetained;
    private bool cleanSession;
    private int maxInflight;
    private bool enableLwt;
    private decimal lwtQos;
    private bool enableLwtRetained;
    private string will;
    private string testament;
    private TimeSpan xactOverrunTimer;

    public MqttAdvEndptControl()
   {
         InitializeComponent();
   }

    /// <summary>
    /// Nothing else pushes the properties to the screen, so call this after setting them. Assigning
    /// IsChecked here can raise the checkbox handlers below, which store the same values back.
    /// </summary>
    public void InitializeContent()
    {
        KeepAliveIntervalControl.Text = KeepAliveInterval.ToString(CultureInfo.CurrentUICulture);
        QualityOfServiceControl.Value = QualityOfService;
        EnableRetainedControl.IsChecked = EnableRetained;
        CleanSessionControl.IsChecked = CleanSession;
        MaxInflightControl.Text = MaxInflight.ToString(CultureInfo.CurrentUICulture);
        EnableLwtControl.IsChecked = EnableLwt;
        LwtQosControl.Value = LwtQos;
        EnableLwtRetainedControl.IsChecked = EnableLwtRetained;
        WillControl.Text = Will;
        TestamentControl.Text = Testament;

        // Checked and Unchecked fire only when IsChecked actually changes, so the disabled state
        // for LWT off is set directly here rather than left to EnableLwtControl_Unchecked. With
        // LWT on but EnableLwtControl disabled, the dependent controls keep whatever state
        // ReadOnly gave them.
        if (EnableLwt)
        {
            if (EnableLwtControl.IsEnabled)  // if control enabled 
            {
                LwtQosControl.IsEnabled = true;
                EnableLwtRetainedControl.IsEnabled = true;
                WillControl.IsEnabled = true;
                TestamentControl.IsEnabled = true;
            }
        }
        else
        {
            LwtQosControl.IsEnabled = false;
            EnableLwtRetainedControl.IsEnabled = false;
            WillControl.IsEnabled = false;
            TestamentControl.IsEnabled = false;
        }

        // Shown as total milliseconds in the current culture's number format; a 1.5 second timer
        // appears as 1500.
        exeOverrunTimer.Text = XactOverrunTimer.TotalMilliseconds.ToString(); // msec
    }

    public int KeepAliveInterval
    {
        get { return keepAliveInterval; }
        set { keepAliveInterval = value; }
    }

    public decimal QualityOfService
    {
        get { return qualityOfService; }
        set { qualityOfService = value; }
    }

    public bool EnableRetained
    {
        get { return enableRetained; }
        set { enableRetained = value; }
    }

    public bool CleanSession
    {
        get { return cleanSession; }
        set { cleanSession = value; }
    }

    public int MaxInflight
    {
        get { return maxInflight; }
        set { maxInflight = value; }
    }

    public bool EnableLwt
    {
        get { return enableLwt; }
        set { enableLwt = value; }
    }

    public decimal LwtQos
    {
        get { return lwtQos; }
        set { lwtQos = value; }
    }

    public bool EnableLwtRetained
    {
        get { return enableLwtRetained; }
        set { enableLwtRetained = value; }
    }

    public string Will
    {
        get { return will; }
        set { will = value; }
    }

    public string Testament
    {
        get { return testament; }
        set { testament = value; }
    }

    public TimeSpan XactOverrunTimer
    {
        get { return xactOverrunTimer; }
        set { xactOverrunTimer = value; }
    }

    #region IPaneContent Members

    public bool? ChangesAccepted
    {
        get { return m_result; }
    }

    /// <summary>
    /// OK and Cancel close the host only when one has been set; otherwise they just record the
    /// result.
    /// </summary>
    public ViewPane Host { get; set; }

   #endregion


   /// <summary>
   /// In read-only mode every input is disabled, so focus goes to Cancel instead.
   /// </summary>
   private void UserControl_Loaded(object sender, RoutedEventArgs e)
   {
      if (m_readonly)
         Cancel.Focus();
      else
         KeepAliveIntervalControl.Focus();
   }

   /// <summary>
   /// Each failing check shows a message and returns, leaving m_result unchanged and the pane open.
   /// Later checks run only once the earlier ones pass.
   /// </summary>
   private void OK_Click(object sender, RoutedEventArgs e)
   {
      // HasError comes from the validation rules on the text box's binding, so the range named in
      // the message is enforced there, not parsed here.
      if (BindingOperations.GetBindingExpression(KeepAliveIntervalControl, TextBox.TextProperty).HasError)
      {
         InterfaceControls.Util.ShowMessageBox("Keep Alive Interval must be between zero and 65535 seconds.",
                            "Keep Alive Interval Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
         return;
      }

      if (BindingOperations.GetBindingExpression(MaxInflightControl, TextBox.TextProperty).HasError)
      {
         InterfaceControls.Util.ShowMessageBox("Max Inflight must be greater than or equal to zero.",
                            "Max Inflight Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
         return;
      }

      // Unlike the two checks above, this one also selects and focuses the offending box and
      // appends the binding's own error text.
      BindingExpression b = BindingOperations.GetBindingExpression(exeOverrunTimer, TextBox.TextProperty);
      if (b.HasError)
      {
         exeOverrunTimer.SelectAll();
         exeOverrunTimer.Focus();

         InterfaceControls.Util.ShowMessageBox("Transaction overrun timer field contains an invalid value\n" + b.ValidationError.ErrorContent.ToString());
         return;
      }

      // if lastwill and testament is being configured, then both will and testament must be filled in
      if (EnableLwt)
      {
         // When both are empty, focus goes to the Will box first.
         if (string.IsNullOrEmpty(Will) || string.IsNullOrEmpty(Testament))
         {
            InterfaceControls.Util.ShowMessageBox("Will (topic) and Testament (message) must be configured.",
                               "Last Will and Testament Error",
                               MessageBoxButton.OK,
                               MessageBoxImage.Hand);

            if (string.IsNullOrEmpty(Will))
            {
               WillControl.SelectAll();
               WillControl.Focus();
            }
            else
            {
               TestamentControl.SelectAll();
               TestamentControl.Focus();
            }

            return;
         }
      }

      m_result = true;
      if (Host != null)
         Host.Close();
   }

   /// <summary>
   /// Cancel skips validation. Properties already changed by the checkbox handlers keep their new
   /// values, so only ChangesAccepted tells the two outcomes apart.
   /// </summary>
   private void Cancel_Click(object sender, RoutedEventArgs e)
   {
      m_result = false;
      if (Host != null)
         Host.Close();
   }


   /// <summary>
   /// Toggles every input and OK together, with Cancel never disabled, and does so without looking
   /// at EnableLwt. Set it before InitializeContent so that method can apply the LWT enable rule
   /// afterwards.
   /// </summary>
   public bool ReadOnly
   {
      get{ return m_readonly; }
      set
      {
         m_readonly = value;

         KeepAliveIntervalControl.IsEnabled = !m_readonly;
         QualityOfServiceControl.IsEnabled = !m_readonly;
         EnableRetainedControl.IsEnabled = !m_readonly;
         CleanSessionControl.IsEnabled = !m_readonly;
         MaxInflightControl.IsEnabled = !m_readonly;
         EnableLwtControl.IsEnabled = !m_readonly;
         LwtQosControl.IsEnabled = !m_readonly;
         EnableLwtRetainedControl.IsEnabled = !m_readonly;
         WillControl.IsEnabled = !m_readonly;
         TestamentControl.IsEnabled = !m_readonly;
         exeOverrunTimer.IsEnabled = !m_readonly;
         OK.IsEnabled = !m_readonly;
      }
   }

   /// <summary>
   /// Opens the advanced endpoint help topic, then records the visit as a SYSTEM log entry. It does
   /// this by running a log edit command through the current appliance's edit handler on this
   /// control's dispatcher.
   /// </summary>
   public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
   {
      Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.MQTT_Endpoint_Advanced); // valreNo endpoint configuration

      // send a log message for the context help
      String message = "Help Page: Mqtt Endpoint, accessed from Mqtt Endpoint Advanced Settings page";
      var cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, message);
      AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
   }

    /// <summary>
    /// These handlers keep the properties in step with the checkboxes, so OK_Click sees the current
    /// choices.
    /// </summary>
    private void EnableRetainedControl_Checked(object sender, RoutedEventArgs e)
    {
        EnableRetained = true;
    }

    private void EnableRetainedControl_Unchecked(object sender, RoutedEventArgs e)
    {
        EnableRetained = false;
    }

    private void CleanSessionControl_Checked(object sender, RoutedEventArgs e)
    {
        CleanSession = true;
    }

    private void CleanSessionControl_Unchecked(object sender, RoutedEventArgs e)
    {
        CleanSession = false;
    }


    /// <summary>
    /// The dependent LWT controls are enabled only while the checkbox itself is enabled, so a
    /// read-only pane stays fully disabled.
    /// </summary>
    private void EnableLwtControl_Checked(object sender, RoutedEventArgs e)
    {
        EnableLwt = true;
        if (EnableLwtControl.IsEnabled)  // if control enabled 
        {
            LwtQosControl.IsEnabled = true;
            EnableLwtRetainedControl.IsEnabled = true;
            WillControl.IsEnabled = true;
            TestamentControl.IsEnabled = true;
        }
    }

    /// <summary>
    /// When the checkbox is disabled, the dependent controls keep the state ReadOnly set.
    /// </summary>
    private void EnableLwtControl_Unchecked(object sender, RoutedEventArgs e)
    {
        EnableLwt = false;
        if (EnableLwtControl.IsEnabled)
        {
            LwtQosControl.IsEnabled = false;
            EnableLwtRetainedControl.IsEnabled = false;
            WillControl.IsEnabled = false;
            TestamentControl.IsEnabled = false;
        }
    }

    private void EnableLwtRetainedControl_Checked(object sender, RoutedEventArgs e)
    {
        EnableLwtRetained = true;
    }

    private void EnableLwtRetainedControl_Unchecked(object sender, RoutedEventArgs e)
    {
        EnableLwtRetained = false;
    }

}
}
