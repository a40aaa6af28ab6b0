using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel {
	/// <summary>
	/// This class represents a driver node instance in the device config tree, which can contain leaves with shallow
	/// one-level hardware device instance, module instance, and shallow one-level subchannel instance.  
	/// </summary>
	public class DrvInst : HWObject {

		private string drvLibVer;
		public string DrvLibVer {
			get {
				return drvLibVer;
			}
		}

		/// <summary>
		/// A driver has no parent and is the root of its tree, so its Path is "\" followed by its
		/// name.
		/// </summary>
		public DrvInst(string name)
			: base(null, name) {
		}

		public DrvInst(string name, string libVer)
			: base(null, name) {
			drvLibVer = libVer;
		}

		/// <summary>
		/// The driver keeps a separate UI list; the base UIDevices returns devInsts itself.
		/// </summary>
		private readonly ObsConfigObjCollection<DevInst> m_UIDevices = new ObsConfigObjCollection<DevInst>();
		public override ObsConfigObjCollection<DevInst> UIDevices {
			get {
				return m_UIDevices;
			}
		}

		/// <summary>
		/// Constructor for driver instance initializes driver library, driver library version and
		/// parses the xml to create leaf object instances configured.
		/// </summary>
		/// <param name="elem">XML configuration node element for this instance.</param>
		/// <param name="factory">The parent configuration object factory delgate to
		/// create configuration objects.</param>
		public DrvInst(IXmlElement elem, IDeviceConfigObjectFactory factory)
			: base(null, elem.GetAttribute("_DrvLib")) {

			// _DrvLibVer is required. The base constructor has already run by now, using _DrvLib
			// as the name.
			drvLibVer = elem.GetAttribute("_DrvLibVer");
			if (drvLibVer.Length == 0)
				throw new ConfigException("DrvLibVer is required");

			GetDevInstType();

			IXmlNodeList nodes = elem.SelectNodes("DevInst");
			foreach (IXmlElement domNode in nodes) {
				// Devices are created without a parent link; ResolveReferences sets it afterwards.
				DevInst hwDev = factory.CreateDevInst(domNode);
				this.devInsts.Add(hwDev);
			}
		}

		/// <summary>
		/// Retrives the device type for Dev_Instance element.
		/// </summary>
		/// <returns>Type of the Dev_Instance</returns>
		protected virtual Type GetDevInstType() {
			return typeof(DevInst);
		}

		/// <summary>
		/// Resolves DrvInst's parent and all children references to point to itself.
		/// </summary>
		/// <param name="config">Configuration object.</param>
		public void ResolveReferences(ConfigBase config) {
			foreach (DevInst devInst in this.devInsts) {
				// The parent is assigned before the child resolves, so the child's own resolution
				// already sees a complete Path.
				devInst.parent = this;
				devInst.ResolveReferences(config);
			}
		}

		/// <inheritdoc/>
		public override IXmlElement Export(IXmlDocument doc) {
			IXmlElement elem = doc.CreateElement("DrvInst");
			// Writes attributes only; ExportWithChildren also appends the devices.
			elem.SetAttribute("_DrvLib", this.Name);
			elem.SetAttribute("_DrvLibVer", this.drvLibVer);
			return elem;
		}

		/// <summary>
		/// Exports the driver together with its devices.
		/// </summary>
		public IXmlElement ExportWithChildren(IXmlDocument doc) {
			IXmlElement elem = doc.CreateElement("DrvInst");
			elem.SetAttribute("_DrvLib", this.Name);
			elem.SetAttribute("_DrvLibVer", this.drvLibVer);
			foreach (DevInst devInst in this.devInsts)
				elem.AppendChild(devInst.ExportWithChildren(doc));
			return elem;
		}

		/// <summary>
		/// Resolves a string path to this driver
		/// </summary>
		/// <param name="path">string path (split on '\')</param>
		/// <returns>RackRoot, Devlnst, or Mod depending on the passed-in string path || null if cannot resolve</returns>
		public ConfigObject ResolvePath(string[] path) {
			// The path has a leading '\', so "\A\B" splits into ["", "A", "B"]: index 1 is the
			// driver and index 2 the device. Fewer than three elements throws
			// IndexOutOfRangeException.
			DevInst dev;
			// skip the empty path at the driver level
			devInsts.TryGetValue(path[2], out dev);
			if ((path.Length == 3) || (dev == null))
				return dev;
			return dev.ResolvePath(path, 3);
		}

		public ConfigObject ResolvePhysicalPath(string[] path) {
			DevInst dev;
			// skip the empty path at the driver level
			devInsts.TryGetValue(path[2], out dev);
			// With exactly three elements the device is matched by Location, refreshed by
			// GetLocation first; deeper paths look the device up by key.
			if (path.Length == 3) {
				foreach (DevInst dev1 in devInsts) {
					dev1.GetLocation();
					if (dev1.Location == path[2])
						return dev1;
				}
				return null;
			}
			if (dev == null)
				return dev;
			return dev.ResolvePhysicalPath(path, 3);
		}

		public ConfigObject ResolveUIDevicePath(string[] path) {
			DevInst dev;
			// skip the empty path at the driver level
			UIDevices.TryGetValue(path[2], out dev);
			if ((path.Length == 3) || (dev == null))
				return dev;
			return dev.ResolvePath(path, 3);
		}

		/// <summary>
		/// Visitor pattern to visit this driver, proceed with its child.
		/// </summary>
		/// <param name="visitor">pointer to the visitor</param>
		public void accept(DeviceVisitor visitor) {
			// preVisit runs before any child and postVisit after all of them.
			visitor.preVisit(this);
			foreach (DevInst child in devInsts) {
				child.accept(visitor);
			}
			visitor.postVisit(this);
		}

		/// <summary>
		/// Updates the devices from the given communication interface. Does nothing by default.
		/// </summary>
		/// <param name="commInterfaceInfo">The instance specific extended communication interface with network settings.</param>
		public virtual void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo) {
		}

		public virtual HWModel.SerialPort CreateSerialModule() {
			return null;
		}
	}
}
