/*
 * Shows the appliance's users in a list that follows the appliance's user-created and user-deleted
 * events, and turns new, edit and delete actions into server commands. Every change is sent in two
 * round trips. First a lock command covers the security database and every configured project.
 * When it succeeds, the user command carried along as context is sent, and its completion callback
 * releases the same locks. The lock list is kept in a field between these asynchronous steps.
 * RoleLookupConverter, found as a resource, gets the security database when Appliance is set, so
 * role names display as their display names and convert back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using System.Globalization;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// UserDetails.xaml の相互作用ロジック
    /// </summary>
    public partial class UserDetails : UserControl
    {
        /// <summary>
        /// Bound to the users list in the constructor. It is rebuilt whenever Appliance is set,
        /// then kept current by the create and delete handlers.
        /// </summary>
        private ObservableCollection<User> userCollection = new ObservableCollection<User>();
        private Appliance m_app;
        private SecurityDB m_security;
        /// <summary>
        /// Filled by GetLocks before each edit. The same list goes into the lock command and, after
        /// the edit completes, into the unlock command, which then clears it.
        /// </summary>
        private System.Collections.Generic.List<EditModel.EditCommands.Lock> m_locks;

        public Appliance Appliance {
            get { return m_app; }
            set {
                // Detaches from the previous appliance so its user events stop changing this list.
                if (m_app != null) {
                    m_app.UserCreated -= OnUserCreated;
                    m_app.UserDeleted -= OnUserDeleted;
                }
                m_app = value;
                m_app.UserCreated += OnUserCreated;
                m_app.UserDeleted += OnUserDeleted;
                m_security = m_app.SecurityDatabase;
                (FindResource("NameLookup") as RoleLookupConverter).Database = m_security;
                // Users of an earlier appliance are dropped first; with no security database the
                // list stays empty.
                userCollection.Clear();
                if (m_security != null) {
                    foreach (User user in m_security.Users.Values) {
                        userCollection.Add(user);
                    }
                }
            }
        }

        private void OnUserDeleted(object sender, DeleteUserEventArgs args) {
            // Matches by name, and First throws if no listed user has that name.
            userCollection.Remove(userCollection.First(u => u.Name == args.Username));
        }

        private void OnUserCreated(object sender, NewUserEventArgs args) {
            userCollection.Add(args.NewUser);
        }

        public UserDetails() {
            InitializeComponent();
            users.ItemsSource = userCollection;
        }

        private void users_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            User user = users.SelectedItem as User;
            if (user != null) {
                User_Edit(user);
            }
        }

        private void NewUserCmd_Executed(object sender, ExecutedRoutedEventArgs e) {
            User_Edit(null);
        }

        /// <summary>
        /// Enables a command only while a row is selected. With no selection the event is left
        /// unhandled, and CanExecute keeps its default of false.
        /// </summary>
        private void Cmd_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            if (users.SelectedItem != null) {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void DeleteUserCmd_Executed(object sender, ExecutedRoutedEventArgs e) {
            User user = users.SelectedItem as User;
            // The logged-in user, compared by name, can't delete itself; any other user needs a
            // Yes in the confirmation box.
            if (App.CurAppliance.Username == user.Name) {
                App.ShowMessageBox("The current user can't be deleted.", "Current User", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
            } else if (App.ShowMessageBox(string.Format(CultureInfo.CurrentUICulture, "Are you sure you want to delete '{0}'?", user.Name), "Confirm Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes) {
                ManagerDeleteUserCommand cmd = new ManagerDeleteUserCommand(user.Name);
                PerformEdit(cmd);
            }
        }

        private void EditUserCmd_Executed(object sender, ExecutedRoutedEventArgs e) {
            User user = users.SelectedItem as User;
            User_Edit(user);
        }

        /// <summary>
        /// A null user means create. For an existing user the dialog gets user.Clone(), and a flag
        /// saying whether it is the logged-in user, which the dialog uses to keep the admin role on
        /// that user.
        /// </summary>
        private void User_Edit(User user) {
            UserEditDlg userEditDlg = new UserEditDlg();
            // Subscribed once per dialog and removed in User_ChangesAccepted.
            userEditDlg.ChangesAccepted += User_ChangesAccepted;
            if (user != null) {
                App.MainWindow.OpenDialog(string.Format("Editing {0}", user.Name), userEditDlg, false);
                userEditDlg.SetUser(user.Clone() as User, m_security.Roles.Values, user.Name == App.CurAppliance.Username);
            } else {
                App.MainWindow.OpenDialog("Create User", userEditDlg, false);
                userEditDlg.SetUser(null, m_security.Roles.Values, false);
            }
        }

        private void User_ChangesAccepted(object sender, UserChangesAcceptedEventArgs e) {
            (sender as UserEditDlg).ChangesAccepted -= User_ChangesAccepted;
            // All commands from the dialog are wrapped in one CompositeCommand, so they pass
            // through a single lock, apply and unlock cycle.
            CompositeCommand cmds = new CompositeCommand();
            foreach (Command cmd in e.Commands) {
                cmds.AddCommand(cmd);
            }
            PerformEdit(cmds);
        }

        private void PerformEdit(Command userCmd) {
            EditModel.Comm.LockCommand lockCmd = new EditModel.Comm.LockCommand();
            GetLocks();
            lockCmd.Locks = m_locks;
            busy.StartBlocking("Acquiring locks...");
            // userCmd rides along as the context object and comes back in AcceptCompleteCallback.
            // Callbacks run on this control's Dispatcher.
            App.CurAppliance.EditHandler.ExecuteCommand(lockCmd, AcquireCompleteCallback, Dispatcher, userCmd);
        }

        /// <summary>
        /// Stops the lock overlay first. Only on Success is the user command sent; lock failure and
        /// comm failure just report, and other statuses do nothing.
        /// </summary>
        private void AcquireCompleteCallback(CommandResponse response, Command cmd, object contextObj) {
            busy.StopBlocking();
            switch (response.Status) {
                case CommandResponse.CommandStatus.Success: {
                        EditModel.Comm.Command userCmd = contextObj as EditModel.Comm.Command;
                        if (userCmd != null) {
                            busy.StartBlocking("Applying changes...");
                            App.CurAppliance.EditHandler.ExecuteCommand(userCmd, UserChangesComplete, Dispatcher);
                        }
                    }
                    break;

                case CommandResponse.CommandStatus.LockFailed: {
                        LockFailedResponse lfr = response as LockFailedResponse;
                        App.ShowMessageBox("Failed to acquire locks!" + lfr.GetDetails(), "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    }
                    break;

                case CommandResponse.CommandStatus.Failure:
                    App.ShowMessageBox("Failed to acquire locks!", "Comm Status", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Locks are released before the result is checked, so they are freed whether the edit
        /// succeeded or not. The unlock is sent with no callback.
        /// </summary>
        private void UserChangesComplete(CommandResponse response, Command cmd, object contextObj) {
            if (m_locks.Any()) {   // Release locks
                EditModel.Comm.UnlockCommand unlockCmd = new EditModel.Comm.UnlockCommand();
                unlockCmd.Locks = m_locks;
                App.CurAppliance.EditHandler.ExecuteCommand(unlockCmd, null, null);
                m_locks = null;
            }
            if (response.Status != CommandResponse.CommandStatus.Success) {
                CompositeCommandResponse cmr = response as CompositeCommandResponse;
                if (cmr != null) {
                    // Only the last entry of the composite's responses is checked.
                    // ObjectAlreadyExists there is shown as a duplicate username, and anything
                    // else as a generic failure.
                    if (cmr.Responses[cmr.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists) {
                        App.ShowMessageBox("Username already exists.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    } else {
                        App.ShowMessageBox("Edit failed!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                    }
                } else {
                    App.ShowMessageBox("Edit failed!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK);
                }
            }
            busy.StopBlocking();
        }

        /// <summary>
        /// One permission lock on the security database plus one project lock per configured
        /// project; two projects, for example, give three locks.
        /// </summary>
        private void GetLocks() {
            m_locks = new List<EditModel.EditCommands.Lock>();
            m_locks.Add(new EditModel.EditCommands.Lock(EditModel.EditCommands.LockType.Permission, "SecurityDB"));
            foreach (SELLELIN.valreNo.EditModel.Project p in App.CurAppliance.Config.Projects) {
                m_locks.Add(new EditModel.EditCommands.Lock(EditModel.EditCommands.LockType.Project, p.Name));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            NewButton.Focus();
        }
    }

    /// <summary>
    /// Converts the name of a role to its display name.
    /// </summary>
    public class RoleLookupConverter : IValueConverter {
        public SecurityDB Database { get; set; }

        /// <summary>
        /// Returns the input unchanged when no database is set or the name isn't a known role.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
            if (Database != null) {
                string roleName = value as string;
                Role role;
                if (Database.Roles.TryGetValue(roleName, out role)) {
                    return role.DisplayName;
                }
            }
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            try {
                string strValue = value as string;
                // Single throws when zero or several roles share the display name, and a null
                // Database throws too. The catch then hands back the input unchanged.
                return Database.Roles.Single(r => (r.Value.DisplayName == strValue)).Key;
            } catch (Exception) {
                return value;
            }
        }

    }
}
