using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
	/// <summary>
	/// Interaction logic for UserEditDlg.xaml
	/// </summary>
	public partial class UserEditDlg : UserControl, IOverlayContent
	{
		#region Data Members

		/// <summary>
		/// This event is raised when the user clicks the OK button.
		/// </summary>
		public event EventHandler<UserChangesAcceptedEventArgs> ChangesAccepted;

		/// <summary>
		/// This event is raised when the user clicks the Cancel button.
		/// </summary>
		public event EventHandler ChangesCanceled;

		/// <summary>
		/// Mutator instance for the user specified in the instance of a UserEditDlg
		/// </summary>
		private User m_user;

		/// <summary>
		/// Specifies if the dialog is closing
		/// </summary>
		private bool m_closing;

		/// <summary>
		/// Specifies whether the current user is observed in this edit.
		/// </summary>
		private bool m_curUser;

		/// <summary>
		/// Set in the password dialog
		/// </summary>
		private string m_newPassword;

		private ObservableCollection<Role> availRoles;

		private ObservableCollection<Role> assignRoles;

		#endregion Data Members

		#region Constructor, Event Handler, Accessors

		/// <summary>
		/// Constructor
		/// </summary>
		public UserEditDlg()
		{
			// The role lists exist before InitializeComponent so the list boxes can be bound to
			// them right after the XAML is loaded.
			availRoles = new ObservableCollection<Role>();
			assignRoles = new ObservableCollection<Role>();

			InitializeComponent();

			AvailableRoles.ItemsSource = availRoles;
			AssignedRoles.ItemsSource = assignRoles;

			// A DataContext already present at construction (for example inherited) raises no
			// DataContextChanged, so wire it here too.
			if (DataContext != null)
			{
				WireViewModel();
			}

			DataContextChanged += new DependencyPropertyChangedEventHandler(UserEditDlg_DataContextChanged);
		}

		/// <summary>
		/// Wire things up once the data context is set.
		/// </summary>
		private void UserEditDlg_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			WireViewModel();
		}

		/// <summary>
		/// Do things like wire up events.
		/// </summary>
		private void WireViewModel()
		{
			UserViewModel vm = ViewModel;

			if (vm != null)
			{
				// Each DataContext change subscribes again without unsubscribing the previous view
				// model, so the same view model set twice gets two handlers.
				vm.EditOperation.Finished += EditOperation_Finished;
			}
		}

		/// <summary>
		/// React to the back-end operation being done.
		/// </summary>
		private void EditOperation_Finished(object sender, Tools.EventArgs<StatusResult> e)
		{
            // A failed operation leaves the dialog open so the administrator can correct the
            // input.
            if (e.Value.Successful)
            {
                // Finished may be raised off the UI thread, so closing the overlay is marshalled
                // back to it.
                MvvmPearls.Threading.Execute.OnUIThread(
                        () =>
                        {
                            // Only now that the back end has applied the changes does the local
                            // User take the assigned roles.
                            if (!IsNewUser)
                            {
                                m_user.Roles.Clear();
                                foreach (Role role in assignRoles)
                                    m_user.Roles.Add(role.Name);
                            }

                            // Set before closing so OnOverlayClosed does not treat this close as a
                            // cancel and raise ChangesCanceled.
                            m_closing = true;

                            if (Overlay != null)
                                Overlay.Close(false);
                        });
            }
		}

		/// <summary>
		/// Get the current view model.
		/// </summary>
		public UserViewModel ViewModel
		{
			get
			{
				return DataContext as UserViewModel;
			}
		}

		#endregion Constructor, Event Handler, Accessors

		#region Methods

		private void UserControl_Loaded(Object sender, RoutedEventArgs e)
		{
			// An existing user shows the Change Password button and a read-only name, so focus
			// goes to the button instead of the name box.
			if (ChangePassword.IsVisible)
			{
				ChangePassword.Focus();
			}
			else
			{
				Username.Focus();
				Username.SelectAll();
			}
		}

		/// <summary>
		/// Specifies whether a new user is being added. This will be true when no user object
		/// has been passed in to SetUser.
		/// </summary>
		public Boolean IsNewUser
		{
			get
			{
				return m_user == null;
			}
		}

		/// <summary>
		/// Get the changes to be made when the user clicks OK.
		/// </summary>
		private IEnumerable<Command> GetUserChanges(out User newUser)
		{
			List<Command> changeList = new List<Command>();

			String userName = Username.Text;

			if (IsNewUser)
			{
				newUser = new User(userName);

				// For a new user the create command comes first, ahead of the role commands that
				// refer to the same name.
				changeList.Add(new AdminCreateUserCommand(userName, Password.Password));

				foreach (Role role in assignRoles)
				{
					newUser.ObsRoles.Add(role.Name);
					changeList.Add(new AdminAddRoleCommand(userName, role.Name));
				}
			}
			else
			{
				newUser = null;

				if (!String.IsNullOrEmpty(m_newPassword))
				{
					changeList.Add(new AdminChangePasswordCommand(userName, m_newPassword));
				}

				// Starts as the assigned set; every role the user already has is removed from it,
				// so what is left are only the roles to add.
				HashSet<string> roleReceiver = new HashSet<string>();

				foreach (Role role in assignRoles)
				{
					roleReceiver.Add(role.Name);
				}

				foreach (string role in m_user.Roles)
				{
					// Remove returns false when the existing role is no longer assigned, which
					// marks it for removal.
					if (!roleReceiver.Remove(role))
					{
						changeList.Add(new AdminRemoveRoleCommand(userName, role));
					}
				}

				// The local User is left as it is until the back end has applied these, so after a
				// failed save OK builds them again (see EditOperation_Finished).
				foreach (string role in roleReceiver)
				{
					changeList.Add(new AdminAddRoleCommand(userName, role));
				}
			}

			return changeList;
		}

		/// <summary>
		/// Sets up the dialog for an existing user, as well as the available and assigned roles.
		/// </summary>
		public void SetUser(User user, IEnumerable<Role> roles, Boolean currentUser)
		{
			m_user = user;
			m_curUser = currentUser;

			// Only the available list is cleared; assignRoles keeps whatever it held, so SetUser
			// is meant for a freshly built dialog.
			availRoles.Clear();

			foreach (Role r in roles)
			{
				availRoles.Add(r);
			}

			if (!IsNewUser)
			{
				Header.Text = "Edit " + user.Name;

				ChangePassword.Visibility = Visibility.Visible;
				PasswordLabel.Visibility = Visibility.Hidden;
				Password.Visibility = Visibility.Hidden;
				ConfirmLabel.Visibility = Visibility.Hidden;
				Confirm.Visibility = Visibility.Hidden;

				Username.IsReadOnly = true;
				Username.IsEnabled = false;
				Username.Text = user.Name;

				foreach (String roleName in user.Roles)
				{
					// First throws if the user holds a role name that is missing from roles.
					Role r = roles.First(x => x.Name == roleName);

					availRoles.Remove(r);
					assignRoles.Add(r);
				}
			}
		}

		/// <summary>
		/// Performs validations on user input and accepts changes to the user.
		/// </summary>
		public void AcceptChanges()
		{
			string message;

			if (!UsernameValidator.IsUsernameValid(Username.Text,out message))
			{
				ServicesContainer.MessageBox.Show(message, "Error",MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

				Username.SelectAll();
				Username.Focus();
				return;
			}

			if (IsNewUser)
			{
				if (String.IsNullOrEmpty(Password.Password))
				{
					ServicesContainer.MessageBox.Show("Password can't be empty.", "Empty Password", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
					Password.SelectAll();
					Password.Focus();
					return;
				}

				if (Password.Password != Confirm.Password)
				{
					ServicesContainer.MessageBox.Show("The confirmation box contains a different value than the password box!", "Password Not Confirmed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
					Password.SelectAll();
					Password.Focus();
					return;
				}
			}
			else if (m_curUser)
			{
				// Only an edit of the signed-in user is checked, so the current user cannot lose
				// the admin role.
				if (!assignRoles.Any(delegate(Role role) { return role.Name == Role.ADMIN.Name; } ))
				{
					ServicesContainer.MessageBox.Show("You can't remove the administrative privilege from the current user.", "Can't Remove Administrative Role", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
					AvailableRoles.SelectedValue = Role.ADMIN.DisplayName;
					AvailableRoles.Focus();
					return;
				}
			}

			// Applies to new and existing users alike: an account needs at least one role.
			if (assignRoles.Count <= 0)
			{
				ServicesContainer.MessageBox.Show("User must be assigned at least one role.", "No Roles Assigned", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
				AvailableRoles.Focus();
				return;
			}
			
			User newUser;
			IEnumerable<Command> list = GetUserChanges(out newUser);

			if (ChangesAccepted != null)
			{
				// The dialog is not closed here; it closes when the view model's EditOperation
				// reports success.
				ChangesAccepted(this, new UserChangesAcceptedEventArgs(newUser, list));
			}
		}

		/// <summary>
		/// Cancels changes to the user.
		/// </summary>
		public void CancelChanges()
		{
			// Marked before Overlay.Close so the Closed handler does not call CancelChanges a
			// second time.
			m_closing = true;

			if (Overlay != null)
				Overlay.Close(false);

			if (ChangesCanceled != null)
			{
				ChangesCanceled(this, new EventArgs());
			}
		}

		/// <summary>
		/// Event handler for OK button click.
		/// </summary>
		private void OK_Click(System.Object sender, RoutedEventArgs e)
		{
			AcceptChanges();
		}

		/// <summary>
		/// Event handler for Cancel button click.
		/// </summary>
		private void Cancel_Click(System.Object sender, RoutedEventArgs e)
		{
			CancelChanges();
		}

		/// <summary>
		/// Specifies a data context object that stores the contextual information of displaying its content.
		/// </summary>
		public IOverlay Overlay
		{
			get { return m_overlay; }
			set
			{
				if(m_overlay != value)
				{
					if(m_overlay != null)
						m_overlay.Closed -= OnOverlayClosed;

					m_overlay = value;

					if(value != null)
						value.Closed += OnOverlayClosed;
				}
			}
		}

		/// <summary>
		/// Cancel the changes if someone else closes the dialog.
		/// </summary>
		void OnOverlayClosed(object sender, EventArgs e)
		{
			// Closing from outside (not via OK or Cancel) is handled as a cancel.
			if (!m_closing)
				CancelChanges();
		}

		/// <summary>
		/// Specifies the overlay to display on top of the content area.
		/// </summary>
		IOverlay m_overlay;

		/// <summary>
		/// Catches pressing the enter key to accept changes and the escape key to cancel the operation.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Return and Escape are handled at the control level, so they accept or cancel
				// from any child field.
				case Key.Return:
					AcceptChanges();
					e.Handled = true;
					break;
				case Key.Escape:
					CancelChanges();
					e.Handled = true;
					break;
				default:
					base.OnKeyDown(e);
					break;
			}
		}

		/// <summary>
		/// Add roles button click event handler.
		/// </summary>
		private void Add_Click(System.Object sender, RoutedEventArgs e)
		{
			// The selection is copied first because moving items out of the bound collection
			// changes SelectedItems during the loop.
			Role[] selAvail = new Role[this.AvailableRoles.SelectedItems.Count];

			this.AvailableRoles.SelectedItems.CopyTo(selAvail, 0);

			foreach (Role role in selAvail)
			{
				availRoles.Remove(role);
				assignRoles.Add(role);
			}
		}

		/// <summary>
		/// Remove roles button click event handler.
		/// </summary>
		private void Remove_Click(System.Object sender, RoutedEventArgs e)
		{
			// Copied for the same reason as in Add_Click: removal alters SelectedItems.
			Role[] selAssigned = new Role[AssignedRoles.SelectedItems.Count];

			AssignedRoles.SelectedItems.CopyTo(selAssigned, 0);

			foreach (Role role in selAssigned)
			{
				assignRoles.Remove(role);
				availRoles.Add(role);
			}
		}

		/// <summary>
		/// Open the modal overlay to change the user's password.
		/// </summary>
		private void ChangePassword_Click(object sender, RoutedEventArgs e)
		{
			PasswordDlg dlg = new PasswordDlg();

			dlg.ChangesAccepted += Password_ChangesAccepted;

			OverlayDetails details = new OverlayDetails(dlg);
			IOverlay overlay = ServicesContainer.ModalOverlays.Create(details);

			overlay.AllowResize = false;

			ServicesContainer.ModalOverlays.Show(overlay);
		}

		/// <summary>
		/// Handle the changes made in modal overlay for the user's password.
		/// </summary>
		private void Password_ChangesAccepted(object sender, EventArgs e)
		{
			PasswordDlg dlg = sender as PasswordDlg;

			// The new password is only stored; it is sent as a change command when OK is accepted.
			m_newPassword = dlg.Password;
		}

		/// <summary>
		/// Context help request
		/// </summary>
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}

		#endregion Methods
	}
}
