/*
 * Wraps one User for the user administration screens and turns delete and edit requests into
 * OperationWithStatus runs against the appliance. Delete asks the operator to confirm and then
 * runs DoDeleteUser. Edit opens a UserEditDlg overlay, and the commands the dialog accepts are
 * combined and run by DoEditUser. Both paths go through PerformEdit, which locks an existing user
 * around the command, and then UserChangesComplete, which turns the outcome into a StatusResult.
 * Appliance must be set before any of this runs, and Parent must be set before EditUser.
 */
using System;
using System.Collections.Generic;
using MvvmPearls.ViewModels;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
using MvvmPearls.Metadata;
using System.Windows;
using System.Globalization;
using SELLELIN.Tools.Tasking;
using System.Threading.Tasks;
using System.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.DataStructures;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Users
{
	public class UserViewModel : ViewModel<User>
	{
		private OperationWithStatus m_deleteOp;
		private OperationWithStatus<Command> m_editOp;
		private IAppliance m_app = null;
		private SecurityDB m_security = null;
		private Lock[] m_locks = null;

		public UserViewModel()
		{
			// Wrap collection so that it doesn't change as selections are made. This won't cause memory leaks
			//  because it's connected to the model (User), so when the model is discarded this is as well
			WrapCollection<RoleViewModel, string>(user => user.ObsRoles, role =>
			{
				// We have to force this property to be set before any collection manipulation happens because
				//  UI will directly alter the collection
				role.SecurityDB = m_security;
			});

			// The delete operation keeps a fixed description. The edit operation takes the command
			// to run as its argument, and DoEditUser sets its description on each run.
			m_deleteOp = new OperationWithStatus(new Operation<StatusResult>(DoDeleteUser)) { Description = "Deleting user..." };
			m_editOp = new OperationWithStatus<Command>(new Operation<Command, StatusResult>(DoEditUser));
		}

		public UsersViewModel Parent { get; set; }
		public IAppliance Appliance 
		{
			get { return m_app; }
			set 
			{
				m_app = value;
				// The value must not be null, since its SecurityDatabase is read at once. Roles
				// wrapped after this point get m_security through the WrapCollection callback, and
				// the loop below updates the roles that are already wrapped.
				m_security = m_app.SecurityDatabase;

				// SecurityDB property isn't wired up to anything here so update all the changes:
				var roles = GetWrappedCollection("ObsRoles") as IEnumerable<RoleViewModel>;
				roles.ForEach(role =>
				{
					role.SecurityDB = m_security;
				});
			}
		}

		public IOperation DeleteOperation { get { return m_deleteOp; } }
		public IOperation EditOperation { get { return m_editOp; } }

		[Command]
		public void Delete()
		{
			// The session's own account is refused outright. For any other user, deletion starts
			// only when the answer is Yes.
			if (ServicesContainer.Session.Username == Model.Name)
			{
				ServicesContainer.MessageBox.Show("The current user can't be deleted.", "Current User", 
					MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
			}
			else if (ServicesContainer.MessageBox.Show(string.Format(CultureInfo.CurrentUICulture, "Are you sure you want to delete '{0}'?", Model.Name),
					"Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				m_deleteOp.Start();
			}
		}

		private Task<StatusResult> DoDeleteUser(CancellationToken token)
		{
			// Deletion goes through PerformEdit, so it takes the same user lock as an edit
			// whenever Model is set.
			return PerformEdit(new AdminDeleteUserCommand(Model.Name), token);
		}

		[Command]
		public void Edit()
		{
			EditUser();
		}

		public void EditUser()
		{
			if (Parent == null)
				throw new InvalidOperationException("Can't perform user edit without Parent property initialized!");

			// For HTTP clients the security database is fetched synchronously before the dialog
			// opens. It replaces m_app.SecurityDatabase only when the reply is a successful
			// GetSecurityDBResponse; otherwise the current database stays.
			if (m_app.Comm.IsHTTPClient())
			{
				// Send command to retreive security DB
				var getSecurityCmd = new GetSecurityDBCommand();
				var getSecurityCmdResp = m_app.CommClient.SendCommand(getSecurityCmd);

				if (getSecurityCmdResp is GetSecurityDBResponse && getSecurityCmdResp.WasSuccessful())
				{
					m_app.SecurityDatabase = (getSecurityCmdResp as GetSecurityDBResponse).SecurityDB;
				}
			}

			// Build the edit dialog
			var editDlg = new UserEditDlg { DataContext = this };
			// User_ChangesAccepted detaches itself the first time it fires, so each dialog starts
			// at most one save.
			editDlg.ChangesAccepted += User_ChangesAccepted;

			// An existing user gets an overlay keyed by its name, and the dialog receives
			// Model.Clone() rather than Model itself. The last argument is true only when editing
			// the logged-in account. A new user gets an unkeyed overlay and a null user.
			if (Model != null)
			{
				var details = new OverlayDetails(editDlg)
				{
					Identifier = Model.Name
				};
				ServicesContainer.ScreenOverlays.FindOrOpen(details);
				editDlg.SetUser(Model.Clone() as User, Parent.Model.Roles.Values, Model.Name==ServicesContainer.Session.Username );
			}
			else
			{
				var details = new OverlayDetails(editDlg);
				ServicesContainer.ScreenOverlays.Open(details);
				editDlg.SetUser(null, Parent.Model.Roles.Values, false);
			}
		}

		private void User_ChangesAccepted(object sender, UserChangesAcceptedEventArgs e)
		{
			var editDlg = sender as UserEditDlg;
			editDlg.ChangesAccepted -= User_ChangesAccepted;

			// All commands from the dialog go into one CompositeCommand, so they run and report as
			// a single edit operation.
			var editCommand = new CompositeCommand();

			foreach (var command in e.Commands)
			{
				editCommand.AddCommand(command);
			}

			m_editOp.Start(editCommand);
		}

		// Apply changes to user
		private Task<StatusResult> DoEditUser(Command editCmd, CancellationToken token)
		{
			if (Model != null)
			{
				// A null Model means the dialog was creating a user rather than editing one.
				m_editOp.Description = "Saving changes to user...";
			}
			else
			{
				m_editOp.Description = "Creating user...";
			}

			return PerformEdit(editCmd, token);
		}

		private Task<StatusResult> PerformEdit(Command userCmd, CancellationToken token)
		{
			Task<DataResult<CommandResponse>> task;

			if (Model != null)
			{
				// Lock user in case it's in currently being edited; the command is sent only once the
				// lock is held, and the lock is released when it is answered
				var locks = m_locks = new Lock[] { new Lock(CommBaseLockType.USER, Model.Name) };
				// When the lock reply is unsuccessful, it is returned as is and userCmd is never
				// executed. Otherwise the unlock is sent after the command's reply without the
				// cancellation token, it is not awaited, and the command's own result is passed
				// on.
				task = m_app.Comm.Send(new LockCommand { Locks = locks }, token).ContinueWith(lockTask => !lockTask.Result.Successful ? lockTask :
					m_app.Comm.Execute(userCmd, token).ContinueWith(t => { m_app.Comm.Send(new UnlockCommand { Locks = locks }); return t.Result; })).Unwrap();

			}
			else
			{
				// A new user has no existing name to lock, so the command runs directly.
				task = m_app.Comm.Execute(userCmd, token);
			}

			return task.ContinueWith<StatusResult>(editTask => UserChangesComplete(editTask));
		}

		private Task<StatusResult> DoEdit(CommandOperationDescription description, Command userCmd, CancellationToken token)
		{
			var task = m_app.Comm.Execute(userCmd, token, false); // New UserCmd already has lock information

			return task.ContinueWith<StatusResult>(t => UserChangesComplete(t));
		}

		private StatusResult UserChangesComplete(Task<DataResult<CommandResponse>> editTask)
		{
			// A transport failure returns its own result. A successful reply becomes "Changes
			// saved". For a failed composite reply, only the last sub-response is checked:
			// ObjectAlreadyExists there gives the duplicate-name message, and a failure anywhere
			// else gives the generic message.
			if (editTask.Result.Successful)
			{
				if (editTask.Result.Data.WasSuccessful())
				{
					return new StatusResult(StatusResult.Type.SUCCESS, "Changes saved");
				}
				else
				{
					var response = editTask.Result.Data as CompositeCommandResponse;
					if (response != null && response.Responses[response.Responses.Count - 1].Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
					{
						return new StatusResult(StatusResult.Type.FAILURE, "A user with the specified username already exists.");
					}
					return new StatusResult(StatusResult.Type.FAILURE, "Failed to save changes to user. ");
				}
			}
			else
			{
				return editTask.Result;
			}
		}
	}
}
