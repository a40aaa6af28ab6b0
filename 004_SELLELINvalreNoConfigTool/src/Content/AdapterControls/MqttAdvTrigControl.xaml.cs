/*
 * Edits advanced MQTT trigger settings. Settings supplies an MqttTrigger as the DataContext for
 * the XAML bindings. Plain properties hold the values that InitializeContent copies into the
 * controls and that the checkbox handlers write back. Both the OK button and the Return key go
 * through OnOK, which checks binding errors and then the Last Will and Testament fields. Only if
 * every check passes does it set ChangesAccepted to true and close the host; Cancel sets it to
 * false. ReadOnly disables every input and OK.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.ConfigTool.Content;
using System.Globalization;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	/// <summary>
	/// Interaction logic for MqttAdvTrigControl.xaml
	/// </summary>
	public partial class MqttAdvTrigControl : UserControl, IPaneContent
	{
		/// <summary>
		/// Null until OK succeeds or Cancel is pressed; true or false after that.
		/// </summary>
		bool? m_result = null;
		bool m_readonly = false;
		/// <summary>
		/// Trigger object that the bindings read through DataContext; it stays null until Settings
		/// receives a non-null value.
		/// </summary>
		MqttTrigger m_trigger = null;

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
        private TimeSpan exeTimer;


        /// <summary>
        /// A null assignment is ignored, so the previous trigger and DataContext stay in place.
        /// </summary>
        public MqttTrigger Settings
		{
			get { return m_trigger; }

			set
			{
				if (value != null)
				{
					this.DataContext = value;
					m_trigger = value;
				}
			}
		}

		public MqttAdvTrigControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Pushes the properties into the controls. The checkbox assignments can raise the Checked
        /// handlers, which store the same values back.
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

            // Checked and Unchecked fire only on a change of IsChecked, so the LWT-off disabled
            // state is applied directly here. With LWT on, the dependent controls are enabled only
            // if EnableLwtControl is enabled, which keeps a pane already made read-only fully
            // disabled.
            if (EnableLwt)
            {
                if (EnableLwtControl.IsEnabled)  // if controll enabled 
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

            // Shown as total milliseconds in the current culture's number format; a 2 second
            // ExeTimer appears as 2000.
            exeOverrunTimer.Text = ExeTimer.TotalMilliseconds.ToString(); // msec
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

	   public TimeSpan ExeTimer
	   {
		   get { return exeTimer; }
		   set { exeTimer = value; }
	   }

	   #region IPaneContent Members

	   public bool? ChangesAccepted
		{
			get { return m_result; }
		}

        public ViewPane Host { get; set; }

        #endregion


        /// <summary>
        /// In read-only mode every input is disabled, so Cancel gets focus.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_readonly)
				Cancel.Focus();
			else
				KeepAliveIntervalControl.Focus();
		}

		/// <summary>
		/// Return anywhere in the pane acts like OK. Focusing OK first takes focus away from the
		/// text box being edited. Under the TextBox default LostFocus update trigger, that commits
		/// its text, so OnOK validates the latest entry. Handled stops the key from going further;
		/// other keys take the base path.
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
				base.OnKeyDown(e);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			OnOK();
		}

		/// <summary>
		/// Shared by the OK button and the Return key. Each failing check shows a message and
		/// returns without touching m_result, so the pane stays open and later checks wait until
		/// the earlier ones pass.
		/// </summary>
		private void OnOK()
		{
			// HasError comes from the binding's validation rules, so the range in the message is
			// enforced by the binding, not by this method.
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

			// This check also selects and focuses the bad entry and appends the binding's own
			// error text to the message.
			BindingExpression b = BindingOperations.GetBindingExpression(exeOverrunTimer, TextBox.TextProperty);
			if (b.HasError)
			{
				exeOverrunTimer.SelectAll();
				exeOverrunTimer.Focus();

				InterfaceControls.Util.ShowMessageBox("Execution overrun timer field contains an invalid value\n" + b.ValidationError.ErrorContent.ToString());
				return;
			}

			// if lastwill and testament is being configured, then both will and testament must be filled in
			if (EnableLwt)
			{
				// Checks the Will and Testament properties. When both are empty, the Will box gets
				// focus first.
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
		/// Cancel skips validation. Properties already changed by the checkbox handlers keep their
		/// values, so only a ChangesAccepted of false marks them as rejected.
		/// </summary>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			m_result = false;
			if (Host != null)
				Host.Close();
		}


		/// <summary>
		/// Toggles all inputs and OK together, with Cancel excepted, without regard to EnableLwt.
		/// Set it before InitializeContent so that method can then apply the LWT enable rule.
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
		/// Shows the trigger advanced help topic, then logs the visit as a SYSTEM entry. The entry
		/// goes through a log edit command run by the current appliance's edit handler on this
		/// control's dispatcher.
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.MQTT_Trigger_Advanced); // valreNo trigger configuration

			// send a log message for the context help
			String message = "Help Page: Mqtt Trigger, accessed from Mqtt Trigger Advanced Settings page";
			var cmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, message);
			AppContainer.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        /// <summary>
        /// These handlers keep the properties in step with the checkboxes, so OnOK and the caller
        /// see the current choices.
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
        /// read-only pane keeps them off.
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
        /// With the checkbox disabled, the dependent controls keep the state ReadOnly set.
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
