/*
 * Builds two log tools for the plugin, one for the system log and one for the audit log. They
 * share the log icons, and each opens its log through its own handler.
 */
using SELLELIN.AppliancePluginLibrary.Assets;
using SELLELIN.AppliancePluginLibrary.Toolbox;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
	/// <summary>
	/// The log tools of the diagnostics category.
	/// </summary>
	public abstract partial class PluginLevel5
	{
		protected void LoadSystemLogTool()
		{
			// The icons are given as generators, so an icon is fetched only when its generator is
			// called.
			m_systemLogTool = new Tool(OnOpenSystemLog, false)
			{
				Name = "System Log",
				Description = "Open the appliance's system log",
				LargeIconGenerator = () => Icons.LargeLog,
				SmallIconGenerator = () => Icons.SmallLog
			};
		}

		protected void LoadAuditLogTool()
		{
			m_auditLogTool = new Tool(OnOpenAuditLog, false)
			{
				Name = "Audit Log",
				Description = "Open the appliance's audit log",
				LargeIconGenerator = () => Icons.LargeLog,
				SmallIconGenerator = () => Icons.SmallLog
			};
		}
	}
}
