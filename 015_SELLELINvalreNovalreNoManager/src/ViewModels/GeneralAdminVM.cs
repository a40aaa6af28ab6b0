using System.ComponentModel;
using System.Windows.Threading;

using SELLELIN.Tools.ViewModels;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
	/// <summary>
	/// View model for AppGeneralAdmin view.
	/// </summary>
	class GeneralAdminVM : ViewModelBase
	{
		Appliance m_appliance;
		Dispatcher m_dispatcher;

		string m_description;
		string m_location;
		string m_contact;

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralAdminVM"/> class.
		/// </summary>
		/// <param name="app">The app.</param>
		/// <param name="disp">The disp.</param>
		public GeneralAdminVM(Appliance app, Dispatcher disp)
		{
			// The three names registered below must match the strings passed to OnPropertyChanged
			// in the setters, or edits to that field will not mark the form dirty.
			DataEditBehavior edit = new DataEditBehavior(this);
			NotifyBehavior = new NotifyBehavior(this);
			QueryBehavior = new QueryBehavior(this);
			EditBehavior = edit;

			edit.RegisterSignificantProperty("Description");
			edit.RegisterSignificantProperty("Location");
			edit.RegisterSignificantProperty("Contact");

			// Apply is sent asynchronously; the outcome is handled in GeneralInfoEditCallback, not
			// here.
			edit.ExecuteApply += OnApplyChanges;
			edit.OnCancelEdit = OnCancelEdit;
			edit.OnEndEdit = OnEndEdit;

			m_appliance = app;
			m_dispatcher = disp;

			// RestoreSettings assigns through the property setters, which raise change
			// notifications and set Dirty; clearing Dirty afterwards makes the freshly loaded
			// values count as unedited.
			RestoreSettings();
			edit.Dirty = false;
		}

		/// <summary>
		/// Gets or sets the Description property.
		/// </summary>
		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				// Only a real change raises the notification, so reassigning the same value leaves
				// Dirty untouched.
				if (m_description != value)
				{
					m_description = value;
					OnPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Location property.
		/// </summary>
		public string Location
		{
			get
			{
				return m_location;
			}
			set
			{
				if (m_location != value)
				{
					m_location = value;
					OnPropertyChanged("Location");
				}
			}
		}

		/// <summary>
		/// Gets or sets the Contact property.
		/// </summary>
		public string Contact
		{
			get
			{
				return m_contact;
			}
			set
			{
				if (m_contact != value)
				{
					m_contact = value;
					OnPropertyChanged("Contact");
				}
			}
		}

		/// <summary>
		/// The command delegate used in when the user selects the Apply button
		/// </summary>
		/// <param name="sender"></param>
		private void OnApplyChanges(object sender)
		{
			GeneralInfo info = new GeneralInfo();
			info.Description = Description;
			info.Location = Location;
			info.Contact = Contact;
			// The command carries the configuration version the screen was loaded from, together
			// with all three fields, even unchanged ones.
			EditGeneralInfoCommand command = new EditGeneralInfoCommand(m_appliance.Config.ConfigVersion, info);
			// The callback is invoked on m_dispatcher, so it may touch bound properties and
			// notification behavior directly.
			m_appliance.EditHandler.ExecuteCommand(command, GeneralInfoEditCallback, m_dispatcher, null);
		}

		/// <summary>
		/// Callback function for General info edit command
		/// </summary>
		/// <param name="resp">comand response</param>
		/// <param name="cmd">command</param>
		/// <param name="contextObj">context object - N/A here</param>
		private void GeneralInfoEditCallback(CommandResponse resp, Command cmd, object contextObj)
		{
			string msg;
			if (resp.Status == CommandResponse.CommandStatus.Success)
			{
				msg = "General information settings were successfully saved.";
				NotifyBehavior.OnNotify(true, "Notify", msg);
				((IEditableObject)EditBehavior).EndEdit();
			}
			else
			{
				msg = "Failed to save general information settings.";
				NotifyBehavior.OnNotify(false, "Error", msg);
				// On failure the edit stays open with the user's values kept, so they can retry
				// Apply or cancel.
				EditBehavior.IsInProgress = false;
			}
		}

		/// <summary>
		/// The callback function for when the user Cancels editing
		/// </summary>
		/// <returns>always true </returns>
		private bool OnCancelEdit()
		{
			//Restore the view to the original settings.
			RestoreSettings();
			return true;
		}

		/// <summary>
		/// The callback function for when the user completes editing
		/// </summary>
		/// <returns>always true </returns>
		private bool OnEndEdit()
		{
			return true;
		}

		/// <summary>
		/// Restores the settings for the users with existing data if found or blank
		/// </summary>
		private void RestoreSettings()
		{
			// With no general info on the device, the fields are shown blank rather than null.
			if (m_appliance.Config.GeneralInfo != null)
			{
				Description = m_appliance.Config.GeneralInfo.Description;
				Location = m_appliance.Config.GeneralInfo.Location;
				Contact = m_appliance.Config.GeneralInfo.Contact;
			}
			else
			{
				Description = "";
				Location = "";
				Contact = "";
			}
		}
	}
}
