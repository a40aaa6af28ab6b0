/*
 * Records an attention event in the appliance's event list on the UI thread, skipping it when an
 * entry with the same message already exists. For FATAL level it also shows a message box, and it
 * reports success.
 */
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands {
    public class AdminNeedsAttentionEvent : NeedsAttentionEvent {
        public AdminNeedsAttentionEvent(int eventId, string msg, string level) :
            base(eventId, msg, level) { }
        public AdminNeedsAttentionEvent(IXmlElement elem) :
            base(elem) { }

        /// <summary>
        /// Handles the command
        /// </summary>
        public override CommandResponse Execute(string username, ConfigBase config) {
            var uiConfig = config as IUIConfig;
            if (uiConfig != null) {
                // The lookup and insert run on the UI thread. The duplicate check compares only
                // message text, so a repeated message with a different id or level is not added
                // again.
                MvvmPearls.Threading.Execute.OnUIThread(() => {
                    bool found = false;
                    foreach (var entry in uiConfig.Appliance.Events) {
                        if (entry.Message == base.Message) {
                            found = true;
                            break;
                        }
                    }
                    // A new entry goes in at index 0, so the newest appears first.
                    if (!found)
                        uiConfig.Appliance.Events.Insert(0, new EventEntry((int)this.eventId, base.Message, base.Level));
                });
            }

            // Show a message box if this was a fatal error
            if (Level == "FATAL")
                // We use the main services container rather than the UI version since this
                // was caused by an internal error.
                ServicesContainer.MessageBox.Show("A fatal error has occurred. Please contact Northwind Support for assistance. " + Message,
                                                  "Fatal error", MessageBoxButton.OK, MessageBoxImage.Hand);

            // Success is returned even when config is not an IUIConfig and nothing was recorded.
            return new CommandResponse(base.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
