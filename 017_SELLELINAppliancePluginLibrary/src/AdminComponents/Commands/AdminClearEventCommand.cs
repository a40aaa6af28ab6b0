/*
 * Applies a clear-events command to the local appliance model. When the configuration is a UI
 * configuration, every event or only the listed event ids are removed from the appliance's event
 * collection, and success is reported either way.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.Threading;
using System.Collections.Generic;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    public class AdminClearEventCommand : ClearEventCommand
    {
        public AdminClearEventCommand(bool clearAllEvents, IList<int> eventIds)
            : base(clearAllEvents, eventIds) { }
        public AdminClearEventCommand(IXmlElement elem)
            : base(elem) { }

        public override CommandResponse Execute(string username, ConfigBase config)
        {
            var uiConfig = config as IUIConfig;
            if (uiConfig != null)
            {
                // The collection is changed through the UI thread helper rather than directly on
                // the calling thread.
                MvvmPearls.Threading.Execute.OnUIThread(() =>
                {
                    if (ClearAllEvents)
                    {
                        uiConfig.Appliance.Events.Clear();
                    }
                    else
                    {
                        EventIds.ForEach((id) => uiConfig.Appliance.Events.Remove(id));
                    }
                });
            }
            
            // Success is returned even when the configuration is not a UI configuration and
            // nothing was removed.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

    }
}
