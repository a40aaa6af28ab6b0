// Stand-in for the plug-in an appliance hands out (the real ones are built per appliance type and are not in the code):
// the appliance stand-in serves this plugin.dll through GetPluginInfoCommand and DownloadFileCommand, and the Appliance
// Manager (013) loads it with its PluginManager. It is a full-level plug-in (017 PluginLevel5: admin and status
// components of the library) whose configuration is the appliance's ConfigBase as the stand-in exports it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.DeviceClasses;

namespace AppliancePlugin
{
	/// <summary>The plug-in for appliances of type eATM (the type the appliance stand-in reports).</summary>
	public class StandInPlugin : PluginLevel5
	{
		public const string MODULE = "eATM";

		public override string SupportedModule
		{
			get { return MODULE; }
		}

		public override Version Version { get; set; }

		/// <summary>No configuration screens of its own.</summary>
		public override IEnumerable<IComponent> ConfigComponents
		{
			get { return Enumerable.Empty<IComponent>(); }
		}

		/// <summary>The configuration the appliance exported (CBEnumCommand CurrentConfig).</summary>
		public override ConfigBase LoadConfig(IXmlElement configXml)
		{
			return new StandInPluginConfig(configXml) { Appliance = Appliance };
		}

		public override string DocumentFolder
		{
			get { return Path.Combine(Path.GetTempPath(), MODULE); }
		}
	}

	/// <summary>The appliance's configuration, read with ConfigBase's own reader and written back the same way.</summary>
	public class StandInPluginConfig : ConfigBase, IUIConfig
	{
		public StandInPluginConfig(IXmlElement elem)
			: base(elem, new DeviceConfigObjectFactory())
		{
			// ConfigBase reads no log settings; the appliance stand-in starts its logs at the defaults.
			SystemLogSettings = new LogSettingsBase(LogSettingsBase.SYSTEM_LOG_TYPE);
			AuditLogSettings = new LogSettingsBase(LogSettingsBase.AUDIT_LOG_TYPE);
		}

		public IAppliance Appliance { get; set; }

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement root = doc.CreateElement("Configuration");
			Export(doc, root);
			return root;
		}

		public override bool CanApplySystemChange()
		{
			return State != Mode.Running;
		}
	}
}
