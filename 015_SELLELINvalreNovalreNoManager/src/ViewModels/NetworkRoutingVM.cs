/*
 * Shows the appliance's interfaces, active and persistent routes and default gateway, and opens a
 * NetworkRouteVM dialog to create, edit or remove one route. Refresh sends a route query to the
 * appliance, and RefreshComplete replaces all three lists with fresh row view models. Busy is
 * raised when a query starts and Finished when its response arrives. When a route dialog closes
 * with its edit ended and no validation error, the lists are fetched again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SELLELIN.Tools;
using ValidationRules = SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.Services;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
	public class NetworkRoutingVM : ViewModelBase, IBusySignaller
	{
		#region Private members

		private IApplianceInfoService m_appliance;
		private System.Windows.Threading.Dispatcher m_dispatcher;
		private ObservableCollection<string> m_interfaces = new ObservableCollection<string>();
		private ObservableCollection<NetworkRouteVM> m_active = new ObservableCollection<NetworkRouteVM>();
		private ObservableCollection<NetworkRouteVM> m_persistent = new ObservableCollection<NetworkRouteVM>();
		private string m_gateway;

		#endregion

		#region ctor/dtor

		public NetworkRoutingVM(IApplianceInfoService appService, System.Windows.Threading.Dispatcher dispatcher)
		{
			// The empty handlers keep both events non-null even when nothing else subscribes, so
			// DeleteComplete can raise Finished without a check.
			Busy += (a) => { };
			Finished += () => { };

			m_appliance = appService;
			m_dispatcher = dispatcher;

			DisplayName = "Network Routing";

			var editBehavior = new DataEditBehavior(this);

			EditBehavior = editBehavior;

			ClosableBehavior = new ClosableBehavior(this);
			NotifyBehavior = new NotifyBehavior(this);
			QueryBehavior = new QueryBehavior(this);
			DisplayBehavior = new DisplayBehavior(this);
						
			InitCommands();

			// The first query is sent during construction, so Busy fires before any outside caller
			// can subscribe.
			Refresh();
		}

		#endregion

		#region Commands

		private void InitCommands()
		{
			CreateRouteCmd = new RelayCommand(
				( param ) =>
				{
					CreateRoute();
				});

			RefreshCmd = new RelayCommand(
				(param) =>
				{
					Refresh();
				});
		}

		public ICommand CreateRouteCmd { get; private set; }

		private RelayCommand m_editActiveCmd;
		/// <summary>
		/// Enabled only when exactly one active route is selected, which the Single call in
		/// EditRoute relies on.
		/// </summary>
		public ICommand EditActiveCmd
		{
			get
			{
				if (m_editActiveCmd == null)
				{
					m_editActiveCmd = new RelayCommand(
						( param ) =>
						{
							EditRoute(ActiveRoutes);
						},
						(param) =>
						{
							return ActiveRoutes.Count(route => route.SelectableBehavior.IsSelected) == 1;
						},
						true);
				}

				return m_editActiveCmd;
			}
		}

		private RelayCommand m_editPersistentCmd;
		public ICommand EditPersistentCmd
		{
			get
			{
				if (m_editPersistentCmd == null)
				{
					m_editPersistentCmd = new RelayCommand(
						(param) =>
						{
							EditRoute(PersistentRoutes);
						},
						(param) =>
						{
							return PersistentRoutes.Count(route => route.SelectableBehavior.IsSelected) == 1;
						},
						true);
				}

				return m_editPersistentCmd;
			}
		}

		private RelayCommand m_delActiveCmd;
		/// <summary>
		/// Like the edit commands, enabled only for exactly one selected row, because DeleteRoutes
		/// uses Single on the same condition.
		/// </summary>
		public ICommand DeleteActiveCmd
		{
			get
			{
				if (m_delActiveCmd == null)
				{
					m_delActiveCmd = new RelayCommand(
						( param ) =>
						{
							DeleteRoutes(ActiveRoutes);
						},
						(param) =>
						{
							return ActiveRoutes.Count(route => route.SelectableBehavior.IsSelected) == 1;
						},
						true);
				}

				return m_delActiveCmd;
			}
		}

		private RelayCommand m_delPersistentCmd;
		public ICommand DeletePersistentCmd
		{
			get
			{
				if (m_delPersistentCmd == null)
				{
					m_delPersistentCmd = new RelayCommand(
						( param ) =>
						{
							DeleteRoutes(PersistentRoutes);
						},
						(param) =>
						{
							return PersistentRoutes.Count(route => route.SelectableBehavior.IsSelected) == 1;
						},
						true);
				}

				return m_delPersistentCmd;
			}
		}

		public ICommand RefreshCmd { get; private set; }

		#endregion

		#region Bindable properties

		public event Action<string> Busy;
		public event Action Finished;

		public System.Collections.Generic.IEnumerable<string> Interfaces
		{
			get
			{
				return m_interfaces;
			}
		}

		/// <summary>
		/// Exposed as IEnumerable, but the object is the ObservableCollection itself, so bound
		/// lists still see its clear and add notifications.
		/// </summary>
		public System.Collections.Generic.IEnumerable<NetworkRouteVM> ActiveRoutes
		{
			get
			{
				return m_active;
			}
		}

		public System.Collections.Generic.IEnumerable<NetworkRouteVM> PersistentRoutes
		{
			get
			{
				return m_persistent;
			}
		}

		public string DefaultGateway
		{
			get
			{
				return m_gateway;
			}
			private set
			{
				m_gateway = value;
				OnPropertyChanged("DefaultGateway");
			}
		}

		#endregion

		#region Methods

		private void CreateRoute()
		{
			// Opens a dialog only if a display service exists and no other child is currently
			// shown.
			if (DisplayBehavior.DisplayService != null && !DisplayBehavior.HasDisplayedChildren)
			{
				// A blank route with metric text "200" and persistent set. Add mode lets every
				// field be typed.
				var nrVM = new NetworkRouteVM(new NetworkRoute("", "", "", "", "200", true),
											  m_appliance,
											  m_dispatcher);
				nrVM.DisplayName = "Create New Route";
				nrVM.NewRoute = true;
				nrVM.EditBehavior.BeginEdit();

				DisplayBehavior.DisplayChild(nrVM, OnCloseRoute);
			}
		}

		private void EditRoute(IEnumerable<NetworkRouteVM> routes)
		{
			if (DisplayBehavior.DisplayService != null && !DisplayBehavior.HasDisplayedChildren)
			{
				// Passes the selected row's own NetworkRoute, so a successful save in the dialog
				// writes into that object before the refresh replaces the rows.
				var nrVM = new NetworkRouteVM(routes.Single(route => route.SelectableBehavior.IsSelected).Route,
											  m_appliance,
											  m_dispatcher);
				nrVM.DisplayName = "Edit Route";
				nrVM.EditRoute = true;
				nrVM.EditBehavior.BeginEdit();

				if (ValidationRules.IPValidation.Validate(nrVM.NetInterface))
				{
					nrVM.NetInterface = "";
				}

				DisplayBehavior.DisplayChild(nrVM, OnCloseRoute);
			}
		}

		private void DeleteRoutes(IEnumerable<NetworkRouteVM> routes)
		{
			if (DisplayBehavior.DisplayService != null)
			{
				var nrVM = new NetworkRouteVM(routes.Single(route => route.SelectableBehavior.IsSelected).Route,
											  m_appliance,
											  m_dispatcher);
				nrVM.DisplayName = "Remove Route";
				// Delete mode freezes every field except the interface, so the dialog shows the
				// route as it was loaded.
				nrVM.EditType = EditRouteCommand.EditTypeEnum.Delete;
				nrVM.EditBehavior.BeginEdit();

				if (ValidationRules.IPValidation.Validate(nrVM.NetInterface))
				{
					nrVM.NetInterface = "";
				}

				DisplayBehavior.DisplayChild(nrVM, OnCloseRoute);
			}
		}

		private void OnCloseRoute(ViewModelBase vm, object obj)
		{
			// Refreshes only when the child is no longer editing and has no validation error.
			if (!vm.EditBehavior.IsEditing && !vm.ValidationBehavior.HasError)
			{
				Refresh();
			}
		}

		private void DeleteComplete(CommandResponse resp, object context)
		{
			// Finished is raised before the result is checked, so the busy state ends whether the
			// delete succeeded or not.
			Finished();

			if (!resp.WasSuccessful())
			{
				NotifyBehavior.OnNotify(false, "Failed to Delete Route", string.Format( "Failed to remove route. {0}", resp.FailureReason ));
			}
			else
			{
				Refresh();
			}
		}

		public void Refresh()
		{
			if (Busy != null)
			{
				Busy("Refreshing routes...");
			}

			var refresh = new GetNetworkRoutesCommand();
			m_appliance.Comm.SendCommandAsync(refresh, null, RefreshComplete, m_dispatcher);
		}
		
		public void RefreshComplete(CommandResponse resp, object contextObj)
		{
			if (Finished != null)
			{
				Finished();
			}

			// A response of any other type leaves the lists as they were and shows no message.
			var result = resp as GetNetworkRoutesResponse;
			if (result != null)
			{
				m_interfaces.Clear();
				m_interfaces.AddAll(result.Interfaces);

				// Each route gets a new row view model, so earlier selections are lost on every
				// refresh.
				m_active.Clear();
				m_active.AddAll(result.ActiveRoutes, route => new NetworkRouteVM(route, m_appliance, m_dispatcher));

				m_persistent.Clear();
				m_persistent.AddAll(result.PersistentRoutes, route => new NetworkRouteVM(route, m_appliance, m_dispatcher));
				
				DefaultGateway = result.DefaultGateway;

				// Re-evaluates the edit and delete commands, whose one-selected condition changes
				// with the new rows.
				m_editActiveCmd.Invalidate();
				m_editPersistentCmd.Invalidate();
				m_delActiveCmd.Invalidate();
				m_delPersistentCmd.Invalidate();
			}
		}

		#endregion
	}
}
