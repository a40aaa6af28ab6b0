/*
 * Overlay view model listing an appliance's events that need attention. Each EventEntry is wrapped
 * in an EventEntryViewModel whose ClearEvent operation joins the aggregate under key 2 and leaves
 * it when unwrapped. A clear-all command operation joins under key 1 once a model loads. The
 * overlay closes itself when the last event is gone, and DisplayNeedsAttention is the static entry
 * point that opens it.
 */
using System;
using System.Linq;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.Tools.Tasking;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools.DataStructures;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.NeedsAttention
{
	public class NeedsAttentionViewModel : ViewModel<IAppliance>
	{
		private AggregateOperation m_op;
		private CommandOperation m_clearAllOp;

		public NeedsAttentionViewModel()
		{
			ClosableBehavior = new DefaultClosableBehavior();
			m_op = new AggregateOperation();

			WrapCollection<EventEntryViewModel, EventEntry>(app => app.Events, WireEvent, UnwireEvent);
		}

		protected override void OnLoadModel()
		{
			if (Model != null)
			{
				// The factory builds a new AdminClearEventCommand(true, null) for each run.
				// Because this operation exists only after a model loads, Clear does nothing
				// before then.
				m_clearAllOp = new CommandOperation(this, Model.Comm,
					() => new AdminClearEventCommand(true, null),
					ExecuteResponse, null, DuplicateProcessMode.ONLY_PROCESS_ONE);

				m_op.AddOperation(1, m_clearAllOp);

				// Only ADMIN permission allows clearing, and with no model it is always false.
				AllowedToClear = Model.Security.Allowed(SELLELIN.valreNo.CommBase.Security.Permission.ADMIN);
			}
			else
			{
				AllowedToClear = false;
			}
		}

		private StatusResult ExecuteResponse(Command command, CommandResponse response)
		{
			if (response.WasSuccessful())
			{
				// After the appliance reports success, the same command is executed locally
				// against Model.Config. The failure text therefore comes from the remote reply, or
				// from the local reply if the remote one succeeded.
				response = command.Execute(ServicesContainer.Session.Username, Model.Config);

				if (response.WasSuccessful())
				{
					return new StatusResult(StatusResult.Type.SUCCESS, "Event cleared");
				}
			}

			return new StatusResult(StatusResult.Type.FAILURE, "Failed to clear event. " + response.FailureReason);
		}

		private void WireEvent(EventEntryViewModel e)
		{
			// The appliance is set on the entry before its clear operation joins the aggregate.
			e.Appliance = Model;
			m_op.AddOperation(2, e.ClearEvent);
		}

		private void UnwireEvent(EventEntryViewModel e)
		{
			m_op.RemoveOperation(e.ClearEvent);

			// This is checked after each removal, so clearing the last entry, one by one or all at
			// once, closes the overlay.
			if (!Model.Events.Any())
			{
				ClosableBehavior.Close();
			}
		}

		public IOperation NeedsAttentionOperations { get { return m_op; } }

		public bool AllowedToClear { get; private set; }

		[Command]
		public void Clear()
		{
			if (m_clearAllOp != null)
			{
				m_clearAllOp.Start();
			}
		}

		public static void DisplayNeedsAttention(IAppliance appliance)
		{
            var viewModel = new NeedsAttentionViewModel()
			{
				Model = appliance
			};

		    var details = new OverlayDetails(new NeedsAttentionView { DataContext = viewModel })
            {
                ViewModel = viewModel
            };

		    // A new view model and view are built on every call, and AllowResize is set on
		    // whichever overlay FindOrOpen returns.
		    var overlay = ServicesContainer.ScreenOverlays.FindOrOpen<NeedsAttentionView>(details);
		    overlay.AllowResize = true;
		}
	}
}
