/*
 * Wraps one event entry and lets a user with ADMIN permission clear it. Setting Appliance builds a
 * clear operation that sends an AdminClearEventCommand for this entry's Id. When the appliance
 * replies with success, the same command is also executed locally against the appliance
 * configuration before success is reported.
 */
using System;
using System.Collections.Generic;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
using MvvmPearls;
using MvvmPearls.Metadata;
using MvvmPearls.ViewModels;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.NeedsAttention
{
   public class EventEntryViewModel : ViewModel<EventEntry>
   {
      private ISession Session { get { return ServicesContainer.Session; } }

      public IAppliance Appliance
      {
         set
         {
            m_appliance = value;

            if (m_appliance != null)
            {
               // The command is built when the operation starts, so it carries the Id of whichever
               // Model is current at that moment.
               m_clearEventOp =
                  new CommandOperation(this,
                                       m_appliance.Comm,
                                       () => new AdminClearEventCommand(false, new List<Int32>() { Model.Id }),
                                       ExecuteResponse,
                                       null,
                                       DuplicateProcessMode.Restart);

               AllowedToClear = m_appliance.Security.Allowed(Permission.ADMIN);
            }
            else
            {
               m_clearEventOp = null;
               AllowedToClear = false;
            }
         }
      }

      private StatusResult ExecuteResponse(Command command, CommandResponse response)
      {
         if (response.WasSuccessful())
         {
            // Both the appliance's reply and the local execution must succeed. On failure, the
            // error message uses the reason from the response that failed.
            response = command.Execute(Session.Username, m_appliance.Config);

            if (response.WasSuccessful())
            {
               return new StatusResult(StatusResult.Type.SUCCESS, "Event cleared");
            }
         }
         return new StatusResult(StatusResult.Type.ERROR, "Failed to clear event. " + response.FailureReason);
      }

      public bool AllowedToClear { get; private set; }

      public IOperation ClearEvent
      {
         get { return m_clearEventOp; }
      }

      [Command]
      public void Clear()
      {
         // Does nothing before an appliance is set or while no entry is loaded.
         if (Model != null && m_clearEventOp != null)
            m_clearEventOp.Start();
      }

      private CommandOperation m_clearEventOp;
      private IAppliance m_appliance;
   }
}
