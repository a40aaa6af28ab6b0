/*
 * View model for a login dialog over an ISession. Stored credentials are copied in when the model
 * loads. Login is enabled only while logged out with a non-blank username and password, and logout
 * only while logged in. Each command closes the dialog and raises LoginComplete with a
 * LoginResultArgs describing the outcome. Logout first waits on an asynchronous check that can
 * refuse it.
 */
using System;
using SELLELIN.AppliancePluginLibrary;
using MvvmPearls.ViewModels;
using SELLELIN.Tools;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels.Behaviors;
using System.Threading.Tasks;

namespace SELLELIN.ApplianceManager.Session
{
    public class LoginViewModel : ViewModel<ISession>
    {
        public LoginViewModel()
        {
            // Each command uses this behavior to close the dialog.
            ClosableBehavior = new DefaultClosableBehavior();
        }

        protected override void OnLoadModel()
        {
            // With no model, the fields are left unchanged and CanLogin stays false.
            if (Model != null)
            {
                Username = Model.Username;
                Password = Model.Password;
            }
        }

        #region event: LoginComplete

        public event EventHandler<LoginResultArgs> LoginComplete;
        #endregion

        public bool CanLogin
        {
            // Whitespace-only text counts as blank, so a username of "  " keeps login disabled.
            get { return (Model != null && !Model.IsLoggedIn && !String.IsNullOrWhiteSpace(Username) && !String.IsNullOrWhiteSpace(Password)); }
        }

        [Command(Preview="CanLogin")]
        public void Login()
        {
            // Success is reported as soon as Model.Login returns; if it throws, no event is raised
            // and the dialog stays open.
            Model.Login(Username, Password);
            // The arguments (true, true) give Successful and LoggedIn true and LoggedOut false.
            EventHandlerUtility.Raise(LoginComplete, this, new LoginResultArgs(true, true));
            ClosableBehavior.Close();
        }

        public bool CanLogout
        {
            get { return ( Model != null && Model.IsLoggedIn); }
        }

        [Command(Preview = "CanLogout")]
        public void Logout()
        {
            // Slightly Complicated - we will not logout if can't shutdown the appliance.
            Task<bool> shutdownTask = ServicesContainer.Login.TryLogout();
            // The continuation runs on the synchronization context captured when Logout is called,
            // so the property changes and the event run on that context.
            shutdownTask.ContinueWith(task =>
            {
                if (task.Result)
                {
                    // Clearing the credentials raises change notifications and leaves CanLogin
                    // false for the next login.
                    Username = null;
                    Password = null;
                    EventHandlerUtility.Raise(LoginComplete, this, new LoginResultArgs(true, false));
                }
                else
                {
                    // cannot logout rigt now, stay logged in
                    EventHandlerUtility.Raise(LoginComplete, this, new LoginResultArgs(false, false));
                }
                // The dialog closes whether or not the logout was allowed.
                ClosableBehavior.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        [Command]
        public void Cancel()
        {
            // Cancel closes the dialog before raising the event, and its null loggedIn leaves both
            // LoggedIn and LoggedOut false.
            ClosableBehavior.Close();
            EventHandlerUtility.Raise(LoginComplete, this, new LoginResultArgs(false, null));
        }

        #region Property: Username

        /// <summary>
        /// Built once and reused for every Username change notification.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs _usernameArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.Username);
        private string m_username;
        public string Username
        {
            get { return m_username; }
            set
            {
                // Assigning the current value raises no notification.
                if (m_username != value)
                {
                    m_username = value;
                    RaisePropertyChanged(_usernameArgs);
                }
            }
        }
        #endregion

        #region Property: Password

        private static readonly System.ComponentModel.PropertyChangedEventArgs _passwordArgs = ObservableHelper.CreateArgs<LoginViewModel>(x => x.Password);
        private string m_password;
        public string Password
        {
            get { return m_password; }
            set
            {
                if (m_password != value)
                {
                    m_password = value;
                    RaisePropertyChanged(_passwordArgs);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Outcome reported by LoginComplete: whether the action succeeded and which session state it
    /// reports.
    /// </summary>
    public class LoginResultArgs : EventArgs
    {
        public bool Successful { get; private set; }
        public bool LoggedIn { get; private set; }
        public bool LoggedOut { get; private set; }

        /// <summary>
        /// Null gives neither flag, as with Cancel; true sets LoggedIn; false sets LoggedOut. A
        /// completed logout passes (true, false) and a refused one passes (false, false), so both
        /// set LoggedOut and only Successful tells them apart.
        /// </summary>
        public LoginResultArgs(bool success, bool? loggedIn)
        {
            this.Successful = success;
            if (loggedIn.HasValue)
            {
                this.LoggedIn = loggedIn.Value;
                this.LoggedOut = !loggedIn.Value;
            }
            else
            {
                this.LoggedIn = false;
                this.LoggedOut = false;
            }
        }
    }
}
