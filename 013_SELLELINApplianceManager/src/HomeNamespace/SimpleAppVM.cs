/*
 * Wraps one IAppliance for the home screen. When a model is loaded, it subscribes to the
 * appliance's reconnect events and to its State and Mode changes, and bundles the appliance's
 * operations into one aggregate for the view to bind to. The commands start the model's connect,
 * load, run, stop and unload operations, and loading first requires a logged-in session. Removal
 * is handed to the parent HomeViewModel. State changes refresh ConnectedOpacity, Mode changes
 * refresh StartStopText, and OnClearModel drops the observer and the aggregate again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using MvvmPearls;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.ApplianceManager.ApplianceNamespace;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.Utilities;

namespace SELLELIN.ApplianceManager.HomeNamespace
{
    public class SimpleAppVM : ViewModel<IAppliance>
	{
		#region Reconnecting
		#region ApplianceOperations

		/// <summary>
		/// Cached change args for ApplianceOperations, raised both when the aggregate is built and
		/// when it is cleared.
		/// </summary>
		private static readonly PropertyChangedEventArgs _appOperationsArgs = ObservableHelper.CreateArgs<SimpleAppVM>(x => x.ApplianceOperations);
		/// <summary>
		/// Null until a model is loaded and again after the model is cleared.
		/// </summary>
		private AggregateOperation m_appOperations;

        public IOperation ApplianceOperations
        {
            get { return m_appOperations; }
        }

        /// <summary>
        /// Runs when a model is assigned; with a null Model, no events, observer or aggregate are
        /// set up.
        /// </summary>
        protected override void OnLoadModel()
        {
            base.OnLoadModel();

            if (Model != null)
            {
                // Each handler is dispatched through Execute.OnUIThread because it changes a bound
                // property. Cancelled, Faulted and Finished all end the reconnecting state.
                Model.Reconnect.Started += (s, e) => Execute.OnUIThread(Reconnect_Started);
                Model.Reconnect.Cancelled += (s, e) => Execute.OnUIThread(Reconnect_Ended);
                Model.Reconnect.Faulted += (s, e) => Execute.OnUIThread(Reconnect_Ended);
                Model.Reconnect.Finished += (s, e) => Execute.OnUIThread(Reconnect_Ended);

                // The observer routes State and Mode property changes to OnStateChanged and
                // OnModeChanged, which re-raise the derived view properties.
                m_appObs = new PropertyObserver<IAppliance>(Model);

                m_appObs.RegisterHandler("State", OnStateChanged);
                m_appObs.RegisterHandler("Mode", OnModeChanged);

                // Combines eight of the model's operations into one IOperation; the numeric first
                // argument is passed to AddOperation as given.
                m_appOperations = new AggregateOperation();
                m_appOperations.AddOperation(5, Model.Connect);
                m_appOperations.AddOperation(3, Model.Disconnect);
                m_appOperations.AddOperation(4, Model.Load);
                m_appOperations.AddOperation(2, Model.Unload);
                m_appOperations.AddOperation(6, Model.UpdateManager);
                m_appOperations.AddOperation(7, Model.UpdatePlugin);
                m_appOperations.AddOperation(8, Model.Stop);
                m_appOperations.AddOperation(9, Model.Run);

                // Tells the view that ApplianceOperations now returns the new aggregate.
                RaisePropertyChanged(_appOperationsArgs);
            }
        }

        /// <summary>
        /// Half opacity while the model reports disconnected, full opacity otherwise; re-evaluated
        /// when OnStateChanged raises its change.
        /// </summary>
        public double ConnectedOpacity
        {
            get
            {
                return Model.IsDisconnected ? 0.5 : 1;
            }
        }

        private enum OpTypes
        {
            Connect,
            Load,
            Unload,
            Run,
            Stop
        }

        private static PropertyChangedEventArgs _connectOpacityArgs = ObservableHelper.CreateArgs<SimpleAppVM>(x => x.ConnectedOpacity);
        private static PropertyChangedEventArgs _reconnectingArgs = ObservableHelper.CreateArgs<SimpleAppVM>(x => x.IsReconnecting);
        private bool m_reconnecting = false;
        public bool IsReconnecting
        {
            get { return m_reconnecting; }
            // Raises a change only when the value actually differs, so repeated
            // Cancelled/Faulted/Finished events produce no extra notifications.
            set
            {
                if (m_reconnecting != value)
                {
                    m_reconnecting = value;
                    RaisePropertyChanged(_reconnectingArgs);
                }
            }
        }

        /// <summary>
        /// Raised from Reconnect_Started, carrying the time remaining on the model's reconnect
        /// timer.
        /// </summary>
        public event EventHandler<ReconnectingEventArgs> StartedReconnecting;

		void Reconnect_Started()
		{
			IsReconnecting = true;
			StartedReconnecting.Raise(this, new ReconnectingEventArgs(Model.ReconnectTimer.Remaining));
		}

		void Reconnect_Ended()
		{
			IsReconnecting = false;
		}

		#endregion ApplianceOperations

		private Dictionary<OpTypes, string> m_curOps = new Dictionary<OpTypes, string>();

		#endregion Reconnecting

		private static PropertyChangedEventArgs _startStopTextArgs = ObservableHelper.CreateArgs<SimpleAppVM>(x => x.StartStopText);
		private PropertyObserver<IAppliance> m_appObs;

		public SimpleAppVM()
		{
		}

		public HomeViewModel Parent { get; set; }

		[Command]
		public void NavigateToAppliance()
		{
            ServicesContainer.Navigation.Navigate(Model);
		}

		[Command]
		public void ConnectToAppliance()
		{
			// Connect is started only while the appliance reports disconnected; otherwise the
			// command does nothing.
			if (Model.IsDisconnected)
            {
                Model.Connect.Start();
            }
		}

		[Command]
		public void LoadAppliance()
		{
			// Without a logged-in session the login dialog is shown first; if ShowLogin returns
			// false, the load is not started.
			if (!ServicesContainer.Session.IsLoggedIn)
			{
				if (!ServicesContainer.Login.ShowLogin())
				{
					return;
				}
			}

			Model.Load.Start();
		}

		[Command]
		public void ToggleApplianceState()
		{
			// In Running mode the toggle stops the appliance; in any other mode it starts it. This
			// matches StartStopText.
			if (Model.Mode == ConfigBase.Mode.Running)
			{
				Model.Stop.Start();
			}
			else
			{
				Model.Run.Start();
			}
		}

		[Command]
		public void UnloadAppliance()
		{
			Model.Unload.Start();
		}

		[Command]
		public void Remove()
		{
			// With no parent set, the command has no effect.
			if (Parent != null)
			{
				Parent.RemoveAppliance(this);
			}
		}

		private void OnStateChanged(IAppliance appliance)
		{
			RaisePropertyChanged(_connectOpacityArgs);
		}

		private void OnModeChanged(IAppliance appliance)
		{
			RaisePropertyChanged(_startStopTextArgs);
		}

		/// <summary>
		/// Clears only when a model is still present: it unregisters both property handlers, drops
		/// the observer and the aggregate, then notifies that ApplianceOperations is now null.
		/// </summary>
		protected override void OnClearModel()
		{
			base.OnClearModel();

			if (Model != null)
			{
				m_appObs.UnregisterHandler("State");
				m_appObs.UnregisterHandler("Mode");
                m_appObs = null;
                m_appOperations = null;

                RaisePropertyChanged(_appOperationsArgs);
			}
		}

		public string StartStopText
		{
			get
			{
				// Any mode other than Running counts as stopped.
				if (Model.Mode != ConfigBase.Mode.Running)
				{
					return "Start";
				}

				return "Stop";
			}
		}

	}
}
