using System;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Toolbox;

namespace SELLELIN.ApplianceManager.Main.Toolbox {
    public partial class ToolboxControl {
        /// <summary>
        /// Joins the provider's saved tool records to the tools given now; a tool without a record
        /// gets a new one, and a provider seen for the first time gets records for all its tools.
        /// </summary>
        private void LoadTools() {
            if (!HasTools)
                return;
            ToolboxProviderData data;
            if (!m_data.ToolboxProviders.TryGetValue(m_provider, out data)) {
                CreateToolData();
                return;
            }
            foreach (var tool in m_categories.SelectMany(category => category.Tools).Where(tool => tool != null)) {
                var record = data.ToolData.FirstOrDefault(r => r.ToolName == tool.Name);
                if (record == null)
                    data.ToolData.Add(new ToolRecord(tool) { ToolName = tool.Name, Favorite = false, LastUsed = DateTime.MinValue, Uses = 0 });
                else
                    record.ToolItem = tool;
            }
        }
    }
}
