/*
 * Edits one network route in a dialog and sends the add, change or delete to the appliance. The
 * edit mode decides which bound fields accept input: the address fields and Persistent only in
 * Add, the gateway and metric in any mode but Delete, and the interface in every mode. The
 * constructor loads the fields from Route, and Apply sends a command built from the fields. Only
 * after a successful response are the fields written back into Route, while Cancel reloads them
 * from Route and closes the view.
 */
using System.Windows;
using System.Windows.Input;
using SELLELIN.Tools;
using ValidationRules = SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
	public class NetworkRouteVM : ViewModelBase
	{
		#region Private members

		private IApplianceInfoService m_appliance;
		private System.Windows.Threading.Dispatcher m_dispatcher;
		private RelayCommand m_closeCmd;

		/// <summary>
		/// Defaults to Add. RestoreSettings briefly forces Add through this field, which bypasses
		/// the notifications raised by the EditType setter.
		/// </summary>
		private EditRouteCommand.EditTypeEnum m_editType = EditRouteCommand.EditTypeEnum.Add;

		/// <summary>
		/// Backing fields for the bound values. They hold the user's text and reach Route only
		/// through SaveSettings.
		/// </summary>
		private string m_dest;
		private string m_mask;
		private string m_nextHop;
		private string m_interface;
		private string m_metric;
		private bool m_persistent;

		#endregion

		#region ctor/dtor

		public NetworkRouteVM(NetworkRoute route, IApplianceInfoService appService, System.Windows.Threading.Dispatcher dispatcher)
		{
			m_appliance = appService;
			m_dispatcher = dispatcher;

			// Route must be set before RestoreSettings at the end of the constructor, which reads
			// every field from it.
			Route = route;

			var edit = new DataEditBehavior(this);
			var validation = new ValidationBehavior(this);

			SelectableBehavior = new SelectableBehavior(this);
			ClosableBehavior = new ClosableBehavior(this);
			NotifyBehavior = new NotifyBehavior(this);
			EditBehavior = edit;
			ValidationBehavior = validation;

			// Only these five inputs are registered as significant; Persistent is not among them.
			edit.RegisterSignificantProperty("Dest");
			edit.RegisterSignificantProperty("Mask");
			edit.RegisterSignificantProperty("NextHop");
			edit.RegisterSignificantProperty("NetInterface");
			edit.RegisterSignificantProperty("Metric");
			// Apply, cancel and end of edit are all routed back into this class, and the end
			// callback saves into Route and closes.
			edit.ExecuteApply += ExecuteApply;
			edit.OnCancelEdit = OnCancelEdit;
			edit.OnEndEdit = OnEndEdit;

			validation.RegisterValidation("Dest", ValidateDestination);
			validation.RegisterValidation("Mask", ValidateMask);
			validation.RegisterValidation("NextHop", ValidateGateway);
			validation.RegisterValidation("NetInterface", ValidateInterface);
			validation.RegisterValidation("Metric", ValidateMetric);

			RestoreSettings();
		}

		/// <summary>
		/// Sends a new NetworkRoute built from the field values rather than Route itself, so Route
		/// stays unchanged until a successful response. EditComplete receives the response, and the
		/// dispatcher is passed along with the request.
		/// </summary>
		private void ExecuteApply(object obj)
		{
			var cmd = new EditRouteCommand(EditType, new NetworkRoute(Dest, Mask, NextHop, NetInterface, Metric, Persistent));
			m_appliance.Comm.SendCommandAsync(cmd, null, EditComplete, m_dispatcher);
		}

		private void EditComplete(CommandResponse resp, object contextObj)
		{
			// The message title and text follow the mode in force when the response arrives.
			if (!resp.WasSuccessful())
			{
				switch (EditType)
				{
					case EditRouteCommand.EditTypeEnum.Add:
						NotifyBehavior.OnNotify(false, "Failed to Create Route", string.Format( "Failed to create route. {0}", resp.FailureReason ));
						break;
					case EditRouteCommand.EditTypeEnum.Change:
						NotifyBehavior.OnNotify(false, "Failed to Edit Route", string.Format( "Failed to change route. {0}", resp.FailureReason ));
						break;
					case EditRouteCommand.EditTypeEnum.Delete:
						NotifyBehavior.OnNotify(false, "Failed to Remove Route", string.Format( "Failed to delete route. {0}", resp.FailureReason ));
						break;
				}

				// The edit is neither ended nor cancelled, so the entered values are kept; only
				// the in-progress flag is cleared.
				EditBehavior.IsInProgress = false;
			}
			else
			{
				// Ends the edit. OnEndEdit, registered in the constructor as the end callback, is
				// what saves into Route and closes.
				EditBehavior.EndEdit();
			}
		}

		/// <summary>
		/// Discards the user's changes by reloading the fields from Route before closing.
		/// </summary>
		private bool OnCancelEdit() 
		{ 
			RestoreSettings();
			ClosableBehavior.Close();
			return true;
		}

		private bool OnEndEdit()
		{
			SaveSettings();
			ClosableBehavior.Close();
			return true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The route object passed to the constructor. For edits and deletes it is the same
		/// instance held by the row in the routing list, so SaveSettings changes that row's route
		/// too.
		/// </summary>
		public NetworkRoute Route { get; private set; }

		#endregion

		#region Viewmodel behavior

		/// <summary>
		/// Created on first access and then reused. It closes through the closable behavior, not
		/// through the edit behavior's cancel or end callbacks.
		/// </summary>
		public ICommand CloseCmd
		{
			get
			{
				if (m_closeCmd == null)
				{
					m_closeCmd = new RelayCommand(
						param =>
						{
							ClosableBehavior.Close();
						});
				}

				return m_closeCmd;
			}
		}

		#endregion

		#region Bindable properties

		public EditRouteCommand.EditTypeEnum EditType
		{
			get
			{
				return m_editType;
			}
			// Every case raises all three mode flags, so bound toggles for both the old and the
			// new mode refresh, and the flag that is now true is raised last. The Enable
			// properties are raised afterwards because they derive from the mode.
			set
			{
				m_editType = value;
				switch (m_editType)
				{
					case EditRouteCommand.EditTypeEnum.Add:
						OnPropertyChanged("EditRoute");
						OnPropertyChanged("DeleteRoute");
						OnPropertyChanged("NewRoute");
						break;
					case EditRouteCommand.EditTypeEnum.Change:
						OnPropertyChanged("NewRoute");
						OnPropertyChanged("DeleteRoute");
						OnPropertyChanged("EditRoute");
						break;
					case EditRouteCommand.EditTypeEnum.Delete:
						OnPropertyChanged("NewRoute");
						OnPropertyChanged("EditRoute");
						OnPropertyChanged("DeleteRoute");
						break;
				}

				OnPropertyChanged("EnableDest");
				OnPropertyChanged("EnableMask");
				OnPropertyChanged("EnableGateway");
				OnPropertyChanged("EnableMetric");
			}
		}

		public bool NewRoute
		{
			get
			{
				return EditType == EditRouteCommand.EditTypeEnum.Add;
			}
			// The assigned value is ignored, so setting false also switches to Add. EditRoute and
			// DeleteRoute behave the same way for their own modes.
			set
			{
				EditType = EditRouteCommand.EditTypeEnum.Add;
			}
		}

		public bool EditRoute
		{
			get
			{
				return EditType == EditRouteCommand.EditTypeEnum.Change;
			}
			set
			{
				EditType = EditRouteCommand.EditTypeEnum.Change;
			}
		}

		public bool DeleteRoute
		{
			get
			{
				return EditType == EditRouteCommand.EditTypeEnum.Delete;
			}
			set
			{
				EditType = EditRouteCommand.EditTypeEnum.Delete;
			}
		}

		public Visibility ShowPersistent
		{
			get
			{
				return NewRoute ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool EnableDest { get { return NewRoute; } }
		public string Dest
		{
			get
			{
				return m_dest;
			}
			set
			{
				// Outside Add mode the assignment is dropped without notice, so Dest keeps its
				// loaded value. Mask and Persistent follow the same rule.
				if (NewRoute)
				{
					m_dest = value;
					OnPropertyChanged("Dest");
				}
			}
		}

		public bool EnableMask { get { return NewRoute; } }
		public string Mask
		{
			get
			{
				return m_mask;
			}
			set
			{
				if (NewRoute)
				{
					m_mask = value;
					OnPropertyChanged("Mask");
				}
			}
		}

		public bool EnableGateway { get { return !DeleteRoute; } }
		public string NextHop
		{
			get
			{
				return m_nextHop;
			}
			set
			{
				// Accepted in Add and Change. In Delete mode the gateway keeps its loaded value,
				// and Metric follows the same rule.
				if (!DeleteRoute)
				{
					m_nextHop = value;
					OnPropertyChanged("NextHop");
				}
			}
		}

		public string NetInterface
		{
			get
			{
				return m_interface;
			}
			set
			{
				// Not gated by mode. This lets NetworkRoutingVM clear the interface after
				// switching a view model to Change or Delete.
				m_interface = value;
				OnPropertyChanged("NetInterface");
			}
		}

		public bool EnableMetric { get { return !DeleteRoute; } }
		public string Metric
		{
			get
			{
				return m_metric;
			}
			set
			{
				if (!DeleteRoute)
				{
					m_metric = value;
					OnPropertyChanged("Metric");
				}
			}
		}

		public bool Persistent
		{
			get
			{
				return m_persistent;
			}
			set
			{
				if (NewRoute)
				{
					m_persistent = value;
					OnPropertyChanged("Persistent");
				}
			}
		}

		#endregion

		#region Validation

		/// <summary>
		/// Returns null when the value is valid and an error text otherwise. The destination and
		/// the mask use the same IP rule, so a mask is checked only for address form.
		/// </summary>
		private static string ValidateDestination(ViewModelBase baseVM)
		{
			var vm = baseVM as NetworkRouteVM;
			if (!ValidationRules.IPValidation.Validate(vm.Dest))
			{
				return "Network Destination must be a valid IP address.";
			}

			return null;
		}

		private static string ValidateMask(ViewModelBase baseVM)
		{
			var vm = baseVM as NetworkRouteVM;
			if (!ValidationRules.IPValidation.Validate(vm.Mask))
			{
				return "Netmask must be a valid IP address.";
			}

			return null;
		}

		private static string ValidateGateway(ViewModelBase baseVM)
		{
			var vm = baseVM as NetworkRouteVM;
			// An empty gateway is allowed; any other text must pass the IP rule.
			if (!string.IsNullOrEmpty(vm.NextHop) &&
				!ValidationRules.IPValidation.Validate(vm.NextHop))
			{
				return "Gateway must contain a valid IP address.";
			}

			return null;
		}

		private static string ValidateInterface(ViewModelBase baseVM)
		{
			// Always returns null, so any interface text passes.
			return null;
		}

		private static string ValidateMetric(ViewModelBase baseVM)
		{
			// For example, in Change mode "250" passes while "0" and "10000" fail. In Delete mode
			// the metric is not checked at all.
			var vm = baseVM as NetworkRouteVM;
			int val;
			// Outside Delete mode any non-numeric text fails, including "Default", so a route shown
			// with the default metric must be given a number before Apply.
			if (!vm.DeleteRoute && (!int.TryParse(vm.Metric, out val) || val < 1 || val > 9999))
			{
				return "Metric must contain an integer value between 1 and 9999.";
			}

			return null;
		}

		#endregion

		#region Restore/Save settings

		private void RestoreSettings()
		{
			// The setters for Dest, Mask, Persistent, NextHop and Metric drop values outside Add
			// mode, so the mode is forced to Add through the field while loading and then put
			// back. No mode notifications are raised.
			EditRouteCommand.EditTypeEnum val = m_editType;
			m_editType = EditRouteCommand.EditTypeEnum.Add;

			Dest = Route.Dest;
			Mask = Route.Mask;
			NextHop = Route.NextHop;
			NetInterface = Route.NetInterface;
			
			// A route that uses its default metric shows the text "Default"; otherwise the number
			// is shown, for example 20 becomes "20".
			if (Route.DefaultMetric)
			{
				Metric = "Default";
			}
			else
			{
				Metric = Route.Metric.ToString();
			}

			Persistent = Route.Persistent;

			m_editType = val;
		}

		/// <summary>
		/// Only the fields the mode allowed to change are written back. Outside Delete mode Metric has
		/// already passed validation, so int.Parse does not meet "Default" here.
		/// </summary>
		private void SaveSettings()
		{
			if (NewRoute)
			{
				Route.Dest = Dest;
				Route.Mask = Mask;
				Route.Persistent = Persistent;
			}

			if (!DeleteRoute)
			{
				Route.NextHop = NextHop;
				Route.Metric = int.Parse(Metric);
			}

			// The interface is written back in every mode, including Delete.
			Route.NetInterface = NetInterface;
		}

		#endregion
	}
}
