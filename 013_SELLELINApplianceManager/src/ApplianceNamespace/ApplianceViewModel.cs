/*
 * Presents one IAppliance to the UI: it offers commands to load, log in, cancel and go home,
 * tracks the last load error, and derives a single ApplianceViewState. When a non-null model is
 * loaded, OnLoadModel subscribes to the Load and Reconnect events and runs their handlers on the
 * UI thread. It also watches the appliance's State and combines all nine appliance operations in
 * an AggregateOperation whose IsRunning is observed. Every one of these callbacks ends in
 * UpdateViewState. Load and reconnect completions first run UpdateErrors, so HasError and
 * ErrorMode reflect the latest LoadResult.
 */
namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;

    using SELLELIN.Tools;
    using SELLELIN.Tools.Tasking;
    using SELLELIN.Tools.DataStructures;

    using MvvmPearls.Threading;
    using MvvmPearls.Metadata;
    using MvvmPearls.ViewModels;
    using MvvmPearls.Utilities;

    using SELLELIN.AppliancePluginLibrary;
    using SELLELIN.AppliancePluginLibrary.Appliance;
    using SELLELIN.AppliancePluginLibrary.Navigation;
    using SELLELIN.AppliancePluginLibrary.Plugin;

    /// <summary>
    /// Carries the time left on the appliance's reconnect timer at the moment a reconnect starts.
    /// Reconnect_Started fills it in.
    /// </summary>
    public class ReconnectingEventArgs : EventArgs
    {
        public TimeSpan ReconnectDelay { get; private set; }

        public ReconnectingEventArgs(TimeSpan delay)
        {
            ReconnectDelay = delay;
        }
    }

    public class ApplianceViewModel : ViewModel<IAppliance>
    {
        /// <summary>
        /// Keys under which each appliance operation is registered in m_appOperations. Each
        /// operation gets its own value.
        /// </summary>
        public const int RECONNECT_PRIORITY = 1;
        public const int UNLOAD_PRIORITY = 2;
        public const int DISCONNECT_PRIORITY = 3;
        public const int LOADING_PRIORITY = 4;
        public const int CONNECT_PRIORITY = 5;
        public const int UPDATE_MANAGER_PRIORITY = 6;
        public const int UPDATE_PLUGIN_PRIORITY = 7;
        public const int STOP_PRIORITY = 8;
        public const int RUN_PRIORITY = 9;

        public event EventHandler<ReconnectingEventArgs> StartedReconnecting;

        private static readonly PropertyChangedEventArgs _appOperationsArgs = ObservableHelper.CreateArgs<ApplianceViewModel>(x => x.ApplianceOperations);
        /// <summary>
        /// Stays null until OnLoadModel runs with a non-null Model, so ApplianceOperations returns
        /// null before then.
        /// </summary>
        private AggregateOperation m_appOperations;
        public IOperation ApplianceOperations
        { 
            get { return m_appOperations; }
        }

        [Command]
        public void LoadAppliance()
        {
            // Only starts the load. The outcome comes back through Load_Finished.
            Model.Load.Start();
        }

        [Command]
        public void GoHome()
        {
            // Clears the error state before navigating to "\\". ViewState itself is not recomputed
            // here.
            HasError = false;
            LastErrorMessage = null;
            NavigationUtility.Navigate(ServicesContainer.Navigation, "\\");
        }

        [Command]
        public void Login()
        {
            // Any existing session is ended first, so the login prompt always starts logged out.
            // The appliance is reloaded only if ShowLogin returns true.
            if (ServicesContainer.Session.IsLoggedIn)
            {
                ServicesContainer.Session.Logout();
            }

            if (ServicesContainer.Login.ShowLogin())
            {
                LoadAppliance();
            }
        }

        [Command]
        public void CancelLoad()
        {
            // The load is cancelled before the view navigates away to "\\".
            Model.Load.Cancel();
            NavigationUtility.Navigate(ServicesContainer.Navigation, "\\");
        }

        [Command]
        public void CancelReconnect()
        {
            Model.Reconnect.Cancel();
            NavigationUtility.Navigate(ServicesContainer.Navigation, "\\");
        }

        private static readonly PropertyChangedEventArgs _viewStateArgs = ObservableHelper.CreateArgs<ApplianceViewModel>(x => x.ViewState);
        private ApplianceViewState m_viewState;
        public ApplianceViewState ViewState
        {
            get
            {
                return m_viewState;
            }
            private set
            {
                // PropertyChanged is raised only on a real change. The setter is private, so only
                // UpdateViewState assigns it.
                if(m_viewState != value)
                {
                    m_viewState = value;
                    RaisePropertyChanged(_viewStateArgs);
                }
            }
        }

        public ApplianceViewModel()
        {
            m_processes = new Dictionary<int, Tuple<string, bool>>();

            WrapProperty<PluginViewModel, IPlugin1>(app => app.Plugin);
        }

        protected override void OnLoadModel()
        {
            base.OnLoadModel();

            // With a null Model nothing is hooked up, and ApplianceOperations stays null.
            if(Model != null)
            {
                // The handlers are wrapped in Execute.OnUIThread, so code that sets bound
                // properties runs on the UI thread whichever thread raises the operation event.
                Model.Load.Finished += (s, e) => Execute.OnUIThread(() => Load_Finished(e));
                Model.Reconnect.Started += (s, e) => Execute.OnUIThread(Reconnect_Started);
                Model.Reconnect.Finished += (s, e) => Execute.OnUIThread(() => Reconnect_Finished(e));

                // Calls OnStateChanged whenever the appliance raises a change for "State".
                m_obs = new PropertyObserver<IAppliance>(Model)
                            .RegisterHandler("State", OnStateChanged);

                // Collects all nine operations so that one IsRunning change can drive
                // UpdateViewState.
                m_appOperations = new AggregateOperation();
                m_appOperations.AddOperation(CONNECT_PRIORITY, Model.Connect);
                m_appOperations.AddOperation(DISCONNECT_PRIORITY, Model.Disconnect);
                m_appOperations.AddOperation(LOADING_PRIORITY, Model.Load);
                m_appOperations.AddOperation(UNLOAD_PRIORITY, Model.Unload);
                m_appOperations.AddOperation(RECONNECT_PRIORITY, Model.Reconnect);
                m_appOperations.AddOperation(UPDATE_MANAGER_PRIORITY, Model.UpdateManager);
                m_appOperations.AddOperation(UPDATE_PLUGIN_PRIORITY, Model.UpdatePlugin);
                m_appOperations.AddOperation(STOP_PRIORITY, Model.Stop);
                m_appOperations.AddOperation(RUN_PRIORITY, Model.Run);

                m_operationObs = new PropertyObserver<AggregateOperation>(m_appOperations)
                                    .RegisterHandler("IsRunning", OnOperationsIsRunningChanged);

                // Notifies bindings that ApplianceOperations now refers to the new aggregate.
                RaisePropertyChanged(_appOperationsArgs);
            }
        }

        private void OnOperationsIsRunningChanged(AggregateOperation operation)
        {
            UpdateViewState();
        }

        private void Reconnect_Started()
        {
            // The delay is read from the timer when the reconnect starts, not from the event args.
            EventHandlerUtility.Raise<ReconnectingEventArgs>(StartedReconnecting, this, new ReconnectingEventArgs(Model.ReconnectTimer.Remaining));

            UpdateViewState();
        }

        /// <summary>
        /// The errors are read from the load result before the view state is refreshed, so
        /// UpdateViewState sees the HasError of this result.
        /// </summary>
        private void Reconnect_Finished(EventArgs<StatusResult> e)
        {
            UpdateErrors(Model.Load.Data);
            UpdateViewState();
        }

        private void Load_Finished(EventArgs<StatusResult> e)
        {
            // Same steps as Reconnect_Finished. The result in e is not used; errors come from
            // Model.Load.Data.
            UpdateErrors(Model.Load.Data);
            UpdateViewState();
        }

        private void OnStateChanged(IAppliance app)
        {
            UpdateViewState();
        }

        private void UpdateErrors(LoadResult result)
        {
            
            // A null result leaves HasError, LastErrorMessage and ErrorMode unchanged.
            if(result == null)
            {
                return;
            }

            // Success clears the flag and message but leaves ErrorMode at its last value.
            if(result.Successful)
            {
                HasError = false;
                LastErrorMessage = null;
                return;
            }

            HasError = true;
            LastErrorMessage = result.Message;

            switch(result.Type)
            {
                case LoadResult.Result.ConnectFailed:

                    // A connect failure is fatal only when getting appliance info failed. For
                    // example, ConnectFailed with GetApplianceInfoFailed gives Fatal, and any
                    // other connect type gives RetryLoad.
                    switch(result.Connection.Type)
                    {
                        case ConnectResult.Result.GetApplianceInfoFailed:
                            ErrorMode = ErrorModes.Fatal;
                            break;
                        default:
                            ErrorMode = ErrorModes.RetryLoad;
                            break;
                    }
                    break;

                case LoadResult.Result.LoginFailed:
                    ErrorMode = ErrorModes.Login;
                    break;

                case LoadResult.Result.NoCredentials:
                    ErrorMode = ErrorModes.Relogin;
                    break;

                // LoadFailed and any result type not listed above both fall back to RetryLoad.
                case LoadResult.Result.LoadFailed:
                default:
                    ErrorMode = ErrorModes.RetryLoad;
                    break;
            }
        }

        private void UpdateViewState()
        {
            // States are chosen in order of precedence: Loaded, then Reconnecting, then Loading,
            // then Error, then Connected or Disconnected. Reconnect is tested before
            // ApplianceOperations.IsRunning, so a running reconnect shows as Reconnecting.
            // Example: the model is Connected, no operation is running and HasError is true, which
            // gives Error rather than Connected.
            if (Model.State == ApplianceState.Loaded)
            {
                ViewState = ApplianceViewState.Loaded;
            }
            else if(Model.Reconnect.IsRunning)
            {
                ViewState = ApplianceViewState.Reconnecting;
            }
            else if (ApplianceOperations.IsRunning)
            {
                ViewState = ApplianceViewState.Loading;
            }
            else if (HasError)
            {
                ViewState = ApplianceViewState.Error;
            }
            else
            {
                // Any model state other than Connected or Loaded maps to Disconnected.
                ViewState = (Model.State == ApplianceState.Connected) ? ApplianceViewState.Connected : ApplianceViewState.Disconnected;
            }
        }

        private static readonly PropertyChangedEventArgs _hasErrArgs = ObservableHelper.CreateArgs<ApplianceViewModel>(x => x.HasError);
        private bool m_hasErr;
        /// <summary>
        /// Changing HasError does not recompute ViewState. That happens only on the next operation,
        /// state or reconnect callback.
        /// </summary>
        public bool HasError
        {
            get { return m_hasErr; }
            set
            {
                if(m_hasErr != value)
                {
                    m_hasErr = value;
                    RaisePropertyChanged(_hasErrArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _errMsgArgs = ObservableHelper.CreateArgs<ApplianceViewModel>(x => x.LastErrorMessage);
        private string m_errMsg;
        public string LastErrorMessage
        {
            get { return m_errMsg; }
            set
            {
                if(m_errMsg != value)
                {
                    m_errMsg = value;
                    RaisePropertyChanged(_errMsgArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs _errorModeArgs = ObservableHelper.CreateArgs<ApplianceViewModel>(x => x.ErrorMode);
        private ErrorModes m_errorMode;
        /// <summary>
        /// Has meaning only while HasError is true, because successful results do not reset it.
        /// </summary>
        public ErrorModes ErrorMode
        {
            get { return m_errorMode; }
            set {
                if(m_errorMode != value)
                {
                    m_errorMode = value;
                    RaisePropertyChanged(_errorModeArgs);
                }
            }
        }

        private PropertyObserver<IAppliance> m_obs;
        private PropertyObserver<AggregateOperation> m_operationObs;

        // Processing Management 
        private Dictionary<int, Tuple<string, bool>> m_processes;
        private int m_curProcess;
    }
}
