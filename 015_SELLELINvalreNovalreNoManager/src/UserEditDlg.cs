/*
 * Dialog that creates a user, or changes an existing user's password and roles. SetUser must be
 * called after construction to pick the mode and fill the available and assigned role lists, and
 * the Add and Remove buttons move roles between those lists. OK or Return validates the input,
 * closes the host pane and raises ChangesAccepted. That event carries the commands that turn the
 * loaded user's state into the edited one. Cancel, Escape or closing the host pane raises
 * ChangesCanceled instead. A new password for an existing user comes from a nested modal password
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Linq;
using System.Collections.ObjectModel;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// UserEditDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class UserEditDlg : UserControl, IPaneContent
    {
        /// <summary>
        /// Together with assignRoles this splits the roles passed to SetUser; a role sits in
        /// exactly one of the two lists.
        /// </summary>
        private ObservableCollection<Role> availRoles = new ObservableCollection<Role>();
        private ObservableCollection<Role> assignRoles = new ObservableCollection<Role>();
        private User m_user;  // null for new user, non-null for editing existing user.
        /// <summary>
        /// True when editing the logged-in user, so AcceptChanges refuses to drop the admin role.
        /// </summary>
        private bool m_curUser;
        /// <summary>
        /// Set only when the nested password dialog is accepted; null or empty means no password
        /// change is sent.
        /// </summary>
        private string m_newPassword;
        private ViewPane m_host;

        public event EventHandler<UserChangesAcceptedEventArgs> ChangesAccepted;
        public event EventHandler ChangesCanceled;

        public UserEditDlg() {
            InitializeComponent();
            AvailableRoles.ItemsSource = availRoles;
            AssignedRoles.ItemsSource = assignRoles;
        }

        /// <summary>
        /// In edit mode the ChangePassword button is visible and takes focus; in create mode the
        /// username field is focused and selected.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (ChangePassword.IsVisible) {
                ChangePassword.Focus();
            } else {
                Username.Focus();
                Username.SelectAll();
            }
        }

        public bool IsNewUser {
            get { return m_user == null; }
        }

        /// <summary>
        /// In create mode it emits a create command, then one add-role command per assigned role,
        /// and builds newUser with those roles. In edit mode it emits an optional password change,
        /// then a role diff, and applies the same diff to m_user.Roles. Example: loaded roles {A,B}
        /// and assigned {B,C}. B is removed from the set and stays, A gives a remove command, and C
        /// is left in the set and gives an add command.
        /// </summary>
        private IEnumerable<Command> GetUserChanges(out User newUser) {
            List<Command> commands = new List<Command>();
            string username = Username.Text;
            if (IsNewUser) {
                newUser = new User(username);
                commands.Add(new ManagerCreateUserCommand(username, Password.Password));
                foreach (Role role in assignRoles) {
                    newUser.ObsRoles.Add(role.Name);
                    commands.Add(new ManagerAddRoleCommand(username, role.Name));
                }
            } else {
                newUser = null;
                if (!string.IsNullOrEmpty(m_newPassword)) {
                    commands.Add(new ManagerChangePasswordCommand(username, m_newPassword));
                }
                HashSet<string> new_roles = new HashSet<string>();
                List<string> toRemove = new List<string>();
                foreach (Role role in assignRoles) {
                    new_roles.Add(role.Name);
                }
                foreach (string role in m_user.Roles) {
                    if (!new_roles.Remove(role)) {
                        commands.Add(new ManagerRemoveRoleCommand(username, role));
                        toRemove.Add(role);
                    }
                }
                // Removal waits until after the loop above so m_user.Roles isn't changed while it
                // is being enumerated.
                foreach (string role in toRemove) {
                    m_user.Roles.Remove(role);
                }
                foreach (string role in new_roles) {
                    commands.Add(new ManagerAddRoleCommand(username, role));
                    m_user.Roles.Add(role);
                }
            }
            return commands;
        }

        /// <summary>
        /// Every role name the user holds must appear in roles, since First has no fallback. Edit
        /// mode hides the password fields and makes the username read-only.
        /// </summary>
        public void SetUser(User user, IEnumerable<Role> roles, bool currentUser) {
            m_user = user;
            m_curUser = currentUser;
            availRoles.Clear();
            foreach (Role role in roles) {
                availRoles.Add(role);
            }
            if (!IsNewUser) {
                ChangePassword.Visibility = Visibility.Visible;
                PasswordLabel.Visibility = Visibility.Collapsed;
                Password.Visibility = Visibility.Collapsed;
                ConfirmLabel.Visibility = Visibility.Collapsed;
                Confirm.Visibility = Visibility.Collapsed;
                Username.IsReadOnly = true;
                Username.Text = user.Name;
                foreach (string roleName in user.Roles) {
                    Role r = roles.First(role => role.Name == roleName);
                    availRoles.Remove(r);
                    assignRoles.Add(r);
                }
            }
        }

        /// <summary>
        /// Checks run in order: username, then the password and confirmation for a new user or
        /// admin retention for the current user, then at least one role. Each failure shows a
        /// message, focuses the field and returns, leaving the dialog open.
        /// </summary>
        public void AcceptChanges() {
            string msg;
            if (!Config.IsUsernameValid(Username.Text, out msg)) {
                App.ShowMessageBox(msg, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                Username.SelectAll();
                Username.Focus();
                return;
            }
            if (IsNewUser) {
                if (string.IsNullOrEmpty(Password.Password)) {
                    App.ShowMessageBox("Password can't be empty.", "Empty Password", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    Password.SelectAll();
                    Password.Focus();
                    return;
                } else if (Password.Password != Confirm.Password) {
                    App.ShowMessageBox("The confirmation box contains a different value than the password box!", "Password Not Confirmed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    Password.SelectAll();
                    Password.Focus();
                    return;
                }
            } else if (m_curUser) {
                if (!assignRoles.Any(role => role.Name == Role.ADMIN.Name)) {
                    App.ShowMessageBox("You can't remove the administrative privilege from the current user.", "Can't Remove Administrative Role", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    AvailableRoles.SelectedValue = Role.ADMIN.DisplayName;
                    AvailableRoles.Focus();
                    return;
                }
            }
            if (assignRoles.Count <= 0) {
                App.ShowMessageBox("User must be assigned at least one role.", "No Roles Assigned", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                AvailableRoles.Focus();
                return;
            }
            // The host is closed before the commands are built and the event is raised.
            if (Host != null) {
                Host.Close();
            }
            User newUser;
            IEnumerable<Command> cmds = GetUserChanges(out newUser);
            if (ChangesAccepted != null) {
                ChangesAccepted(this, new UserChangesAcceptedEventArgs(newUser, cmds ));
            }
        }

        public void CancelChanges() {
            if (Host != null) {
                Host.Close();
            }
            if (ChangesCanceled != null) {
                ChangesCanceled(this, new EventArgs());
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            AcceptChanges();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            CancelChanges();
        }

        /// <summary>
        /// Moves the Closed subscription from the old host to the new one, so only the current
        /// host's closing cancels this dialog.
        /// </summary>
        public ViewPane Host {
            get { return this.m_host; }
            set {
                if (this.m_host != value) {
                    if (this.m_host != null) {
                        this.m_host.Closed -= new RoutedEventHandler(host_Closed);
                    }
                    this.m_host = value;
                    if (value != null) {
                        value.Closed += new RoutedEventHandler(host_Closed);
                    }
                }
            }

        }

        /// <summary>
        /// Closing the pane by any other route counts as a cancel.
        /// </summary>
        private void host_Closed(object sender, RoutedEventArgs e) {
            CancelChanges();
        }

        /// <summary>
        /// Return accepts and Escape cancels; other keys go to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.Key) {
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

        private void Add_Click(object sender, RoutedEventArgs e) {
            // Selected items are copied out first, because moving roles out of the source list
            // changes its SelectedItems during the loop.
            Role[] selected = new Role[AvailableRoles.SelectedItems.Count];
            AvailableRoles.SelectedItems.CopyTo(selected, 0);
            foreach (Role role in selected) {
                availRoles.Remove(role);
                assignRoles.Add(role);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e) {
            Role[] selected = new Role[AssignedRoles.SelectedItems.Count];
            AssignedRoles.SelectedItems.CopyTo(selected, 0);
            foreach (Role role in selected) {
                assignRoles.Remove(role);
                availRoles.Add(role);
            }
        }

        /// <summary>
        /// The password dialog opens as a modal child of this dialog's host. Only its accepted
        /// result is stored, and nothing is sent until this dialog is accepted.
        /// </summary>
        private void ChangePassword_Click(object sender, RoutedEventArgs e) {
            PasswordDlg dlg = new PasswordDlg();
            dlg.ChangesAccepted += Password_ChangesAccepted;
            ViewPane pane = App.MainWindow.OpenNestedDialog(dlg, "Change Password");
            Host.OpenModalChild(pane);
        }

        void Password_ChangesAccepted(object sender, EventArgs e) {
            PasswordDlg dlg = sender as PasswordDlg;
            m_newPassword = dlg.Password;
        }

        /// <summary>
        /// Shows the help page, then sends an audit log entry with no callback.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
            Help.ShowContextHelp(App.MainWindow, ContextIDs.User_Dialog);
            
            string HelpString = "Help Page: User Dialog, accessed from Edit User Dialog";

            LogMessageEditCommand logCmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, HelpString);
            App.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, Dispatcher);
        }
    }

    /// <summary>
    /// Event arguments for when changes have been accepted during user create/edit.
    /// </summary>
    public class UserChangesAcceptedEventArgs : EventArgs {
        /// <summary>
        /// Null when an existing user was edited; set only in create mode.
        /// </summary>
        public User NewUser { get; private set; }
        public IEnumerable<Command> Commands { get; private set; }

        public UserChangesAcceptedEventArgs(User newUser, IEnumerable<Command> commands) {
            NewUser = newUser;
            Commands = commands;
        }
    }
}
