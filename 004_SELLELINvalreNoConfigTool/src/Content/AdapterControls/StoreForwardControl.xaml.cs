/*
 * Edits a store-and-forward queue settings object in WPF. InitializeContents (or the Settings
 * setter) binds an SFQSettings instance, splits its TTL in seconds into day, hour, minute and
 * second properties, and keeps its SMTP sub-settings in a separate field. Each TTL property setter
 * writes the recombined total back to the bound settings unless the indefinite box is checked;
 * while it is checked, TTL holds Int32.MaxValue. The SMTP editor opens as a modal pane, and its
 * edit and close callbacks decide whether a newly created SMTPSettings is kept and attached.
 * OverwritePolicyConverter maps the overwrite flag to and from the two policy strings shown in the
 * UI.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.ViewModels;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
	public partial class StoreForwardControl : UserControl, INotifyPropertyChanged, IPaneContent

	{

        public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// The settings currently bound. Every TTL and SMTP handler writes into this object, so
		/// InitializeContents must run before any of them.
		/// </summary>
		private SFQSettings m_sfqSettings;
		/// <summary>
		/// SMTP settings held apart from m_sfqSettings so they survive unchecking enableSMTP and
		/// can be reattached when it is checked again.
		/// </summary>
		private SMTPSettings m_smtpSettings;
		/// <summary>
		/// True while the SMTP pane is editing an SMTPSettings created just for it. If the pane
		/// closes without an edit, that object is dropped.
		/// </summary>
		private bool m_nullSMTP;
		public StoreForwardControl()
		{
			InitializeComponent();
		}

		public void InitializeContents(SFQSettings settings)
		{
            SFQSizeVal.HighBound = SystemLimits.Instance.MaxSFQMBSize;

            // A null argument means store-and-forward is off. The checkbox shows that, while a
            // default object is still bound so the fields have something to edit.
            enableSF.IsChecked = (settings != null);
			if (settings == null)
			{
				settings = GenerateDefSFQSettings();
			}
            // Clearing first forces the bindings to refresh even when the same settings object is
            // passed again.
            this.DataContext = null;
            m_sfqSettings = settings;            
			this.DataContext = settings;

			// Initialize indefinite time
			if (settings.TTL >= Int32.MaxValue)
			{
				// Int32.MaxValue marks an indefinite TTL. Checking the box first makes the TTL
				// setters below skip UpdateTTL, so the one-day placeholder does not overwrite that
				// value.
				indefinite.IsChecked = true;
				TTLDays = 1;
				TTLHours = 0;
				TTLMinutes = 0;
				TTLSeconds = 0;
			}
			else
			{
				// Example: a TTL of 90061 splits into 1 day, 1 hour, 1 minute and 1 second, and
				// UpdateTTL recombines these to the same 90061.
				TimeSpan ts = TimeSpan.FromSeconds(settings.TTL);
				TTLDays = ts.Days;
				TTLHours = ts.Hours;
				TTLMinutes = ts.Minutes;
				TTLSeconds = ts.Seconds;
				indefinite.IsChecked = false;
			}

			// SMTP settings
			if (m_sfqSettings.SMTPSettings != null)
			{
				m_smtpSettings = m_sfqSettings.SMTPSettings;
				enableSMTP.IsChecked = true;
			} else
			{
				m_smtpSettings = null;
				enableSMTP.IsChecked = false;
			}
		}

		public static SFQSettings GenerateDefSFQSettings()
		{
			SFQSettings settings = new SFQSettings();
			return settings;
		}

		public SFQSettings Settings
		{
			get 
			{
				// A null return tells the caller store-and-forward is disabled, matching the null
				// that InitializeContents accepts. The bound object keeps its edits either way.
				if (enableSF.IsChecked == null || enableSF.IsChecked.Value == false)
					return null;
				else
					return m_sfqSettings;
			}
			set
			{
				this.InitializeContents(value);
			}
		}

		int m_days;
		int m_hours;
		int m_minutes;
		int m_seconds;
		/// <summary>
		/// Each TTL component setter stores its value, recomputes the total seconds unless
		/// indefinite is checked, then notifies bindings by property name.
		/// </summary>
		public int TTLDays
		{
			get { return m_days; }
			set 
			{ 
				m_days = value;
				if (indefinite.IsChecked != true)
					this.UpdateTTL();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TTLDays"));
			}
		}

		public int TTLHours
		{
			get { return m_hours; }
			set 
			{
				m_hours = value;
				if (indefinite.IsChecked != true)
					this.UpdateTTL();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TTLHours"));
			}
		}

		public int TTLMinutes
		{
			get { return m_minutes; }
			set
			{
				m_minutes = value;
				if (indefinite.IsChecked != true)
					this.UpdateTTL();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TTLMinutes"));
			}
		}

		public int TTLSeconds
		{
			get { return m_seconds; }
			set
			{
				m_seconds = value;
				if (indefinite.IsChecked != true)
					this.UpdateTTL();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("TTLSeconds"));
			}
		}

		private void UpdateTTL()
		{
			// Example: 2 days and 3 hours give 183600 seconds. A total above Int32.MaxValue
			// seconds, about 24855 days, makes Convert.ToInt32 throw OverflowException.
			TimeSpan ts = new TimeSpan(m_days, m_hours, m_minutes, m_seconds);
			m_sfqSettings.TTL = Convert.ToInt32(Math.Round(ts.TotalSeconds));
		}

		private bool m_readonly;
		/// <summary>
		/// Enables or disables every editing control together and leaves the bound settings
		/// unchanged.
		/// </summary>
		public bool ReadOnly
		{
			get { return m_readonly; }
			set
			{
				m_readonly = value;
				enableSF.IsEnabled = !m_readonly;
				queueSize.IsEnabled = !m_readonly;
				overwritePolicy.IsEnabled = !m_readonly;
				indefinite.IsEnabled = !m_readonly;
				day.IsEnabled = !m_readonly;
				hour.IsEnabled = !m_readonly;
				minute.IsEnabled = !m_readonly;
				second.IsEnabled = !m_readonly;
				enableSMTP.IsEnabled = !m_readonly;
				smtpSettings.IsEnabled = !m_readonly;
			}
		}

		/// <summary>
		/// Returns true with a message when a field is invalid and moves focus to the first bad
		/// field. Nothing is checked when store-and-forward is off, and the TTL fields are checked
		/// only when the TTL is not indefinite. Each check reads its binding's validation error
		/// state.
		/// </summary>
		public bool IsInvalidFields(out string msg)
		{
			if (enableSF.IsChecked != null && enableSF.IsChecked.Value == true)
			{
				if (queueSize.GetBindingExpression(TextBox.TextProperty).HasError == true)
				{
					msg = "Queue size must be an integer from 1 to 200.";					
					this.queueSize.Focus();
					return true;
				}
				if (string.IsNullOrEmpty(this.overwritePolicy.Text))
				{
					msg = "No overwrite policy selected for store & forward.";
					this.overwritePolicy.Focus();
					return true;
				}
				if (indefinite.IsChecked != true)
				{
					// Check time to live fields
					if (day.GetBindingExpression(TextBox.TextProperty).HasError == true)
					{
						msg = "Entry in time to live day field is invalid.";
						day.Focus();
						return true;
					}
					else if (hour.GetBindingExpression(TextBox.TextProperty).HasError == true)
					{
						msg = "Entry in time to live hour field is invalid.";
						hour.Focus();
						return true;
					}
					else if (minute.GetBindingExpression(TextBox.TextProperty).HasError == true)
					{
						msg = "Entry in time to live minute field is invalid.";
						minute.Focus();
						return true;
					}
					else if (second.GetBindingExpression(TextBox.TextProperty).HasError == true)
					{
						msg = "Entry in time to live second field is invalid.";
						second.Focus();
						return true;
					}
				}
			}
			msg = "Validation successful.";
			return false;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			enableSF.Focus();
		}

		private void indefinite_Checked(object sender, RoutedEventArgs e)
		{
			// Switching to indefinite writes the marker value directly. The component fields keep
			// their values, so unchecking restores the previous duration through UpdateTTL.
			m_sfqSettings.TTL =  Int32.MaxValue;
		}

		private void indefinite_Unchecked(object sender, RoutedEventArgs e)
		{
			this.UpdateTTL();
		}

		private void smtpSettings_Click(object sender, RoutedEventArgs e)
		{
			this.OpenSMTPSettings();
		}

		private void OpenSMTPSettings()
		{
			// When no SMTP settings exist, the pane edits a new SMTPSettings and flags it, so
			// SMTPPane_Closed can discard it unless the editor reported an edit.
			if (m_smtpSettings == null)
			{
				m_smtpSettings = new SMTPSettings();
				m_nullSMTP = true;
			}
			else
			{
				m_nullSMTP = false;
			}

            SMTPSettingsVM smtpVM = new SMTPSettingsVM(AppContainer.Config, m_smtpSettings, AppContainer.commClient, AppContainer.editCommandHandler, Dispatcher);
			smtpVM.EditBehavior.BeginEdit();
			// An edit marks the settings as kept and checks enableSMTP, whose Checked handler
			// attaches them to m_sfqSettings.
			smtpVM.EditBehavior.ObjectEdited += new Action<object>(this.SMTPSettings_Edited);
						
			DisplayArgs displayArgs = new DisplayArgs();
			// Places the pane just below the button's lower-left corner, in main window
			// coordinates.
			Point loc = smtpSettings.TranslatePoint(new Point(0, smtpSettings.ActualHeight), Application.Current.MainWindow);

			displayArgs.HorizontalAlignment = HorizontalAlignment.Left;
			displayArgs.VerticalAlignment = VerticalAlignment.Top;
			displayArgs.AutoPosition = false;
			displayArgs.X = loc.X;
			displayArgs.Y = loc.Y;
			// The button stays disabled until SMTPPane_Closed, so only one SMTP pane opens at a
			// time.
			smtpSettings.IsEnabled = false;
			ViewPane p = AppContainer.layout.DisplayContent(smtpVM, SMTPPane_Closed, displayArgs)  as ViewPane;

			// The pane is hosted modally only when the layout returned a ViewPane and this control
			// has a Host.
			if (p != null && Host != null)
			{
				this.Host.OpenModalChild(p);
			}            
		}

		private void SMTPSettings_Edited(object obj)
		{
			m_nullSMTP = false;
			enableSMTP.IsChecked = true;
		}

		private void SMTPPane_Closed(ViewModelBase vm, object container)
		{
			smtpSettings.IsEnabled = true;
			if (m_nullSMTP == true)
			{
				m_smtpSettings = null;
			}
		}

		/// <summary>
		/// With no SMTP settings yet, the box is reverted and the editor opened. It becomes checked
		/// again only through SMTPSettings_Edited.
		/// </summary>
		private void enableSMTP_Checked(object sender, RoutedEventArgs e)
		{
			if (m_smtpSettings != null)
				m_sfqSettings.SMTPSettings = m_smtpSettings;
			else
			{
				enableSMTP.IsChecked = false;
				this.OpenSMTPSettings();
			}
		}

		private void enableSMTP_Unchecked(object sender, RoutedEventArgs e)
		{
			// Only detaches the settings from the queue; m_smtpSettings keeps its values for
			// re-checking.
			m_sfqSettings.SMTPSettings = null;
		}

        public ViewPane Host
		{
			get;
			set;
		}		
	}

	public class OverwritePolicyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// True maps to "Discard oldest" and false to "Discard newest". ConvertBack treats any
			// other text as false.
			string text = System.Convert.ToBoolean(value, System.Globalization.CultureInfo.CurrentUICulture) ? "Discard oldest" : "Discard newest";
			return text;

		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value.ToString() == "Discard oldest" ? true : false;
		}
	}
}
