/*
 * Represents a Modbus device in the configuration tree in one of two roles: a bridge, which is a
 * TCP I/O port holding child nodes, or a node, which holds tags. An empty or non-empty IoPort
 * selects the role both when loading from XML and when exporting, so the two roles read and write
 * separate attribute sets. When device lists are refreshed, a bridge rebuilds its children from
 * the configured device found by its path, and a node enumerates its tags instead. Clone and
 * CreateAndUpdateDevice start from a shallow copy and then replace the child collections the copy
 * must not share.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class ModbusDevInst : DevInst
    {
		/// <summary>
		/// A non-empty value marks a bridge and an empty one marks a node; detected bridges get
		/// "TCP".
		/// </summary>
		public string IoPort;
		private string messageIdle;
		private int retries;
		private string regAddrType;
		/// <summary>
		/// These limit settings stay as text and pass unchanged between the XML attributes and the
		/// properties.
		/// </summary>
		private string maxDataBytes;
		private string maxDataByteReadGap;
		private string singleRegWrites;
		/// <summary>
		/// Stored inverted against the TestRegType attribute: "ON" in the XML is held here as
		/// "OFF", and anything else is held as "ON".
		/// </summary>
		private string combineDifferentDataTypes;
		
		public override bool UsesTimeout { get { return false; } }
		public int NodeAddr { get { return Node; } set { Node = value; } }
		
		public string MessageIdle { get { return messageIdle; } set { messageIdle = value; } }
		public int Retries { get { return retries; } set { retries = value; } }
		
		public string RegAddrType { get { return regAddrType; } set { regAddrType = value; } }
		
		public string MaxDataBytes { get { return maxDataBytes; } set { maxDataBytes = value; } }
		public string MaxDataByteReadGap { get { return maxDataByteReadGap; } set { maxDataByteReadGap = value; } }
		public string SingleRegWrites { get { return singleRegWrites; } set { singleRegWrites = value; } }
		public string CombineDifferentDataTypes { get { return combineDifferentDataTypes; } set { combineDifferentDataTypes = value; } }

		/// <summary>
		/// Always reports configured; the setter stores nothing and only raises a change
		/// notification.
		/// </summary>
		public override DevInst.DisplayType DisplayStatus { get { return DevInst.DisplayType.configured; } set { OnPropertyChanged("DisplayStatus"); } }
		public override bool CanEditTags { get { return true; } }

		public ModbusDevInst(HWObject parent, string name) : base(parent, name)
		{
			this.UsesIPPort = true;
			// 502 is the standard Modbus TCP port, used whenever no other port is given.
			this.IPPort = 502;
		}

        // For Project Configuration
        public ModbusDevInst(HWObject parent, string name, string ipAddr, int node, string rspToMs) : base(parent, name)
		{
			this.IPAddr = ipAddr;
			this.Node = node;
			this.RspToMs = rspToMs;
			this.UsesIPPort = true;
			this.IPPort = 502;
		}

        // For Hardware Detect
        public ModbusDevInst(HWObject parent, ModuleInfo moduleInfo) : base(parent)
		{
			parent = moduleInfo.parent;
			this.Configured = true;
			ModName = moduleInfo.moduleName;
			IsIPNetwork = moduleInfo.isIPNetwork;
			NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
			NetworkAddressText = moduleInfo.networkAddressText;
			// A bridge gets the TCP port and an IPAddr of a single space, which is non-empty; a
			// node gets node address 0. Any other module type leaves both role flags as the base
			// sets them.
			switch (moduleInfo.moduleType)
			{
				case (int)ModuleType.Bridge:
					this.IoPort = "TCP";
					IsBridge = true;
					IsCPU = false;
					IPAddr = " ";
					break;

				case (int)ModuleType.Node:
					IsBridge = false;
					IsCPU = true;
					Node = 0;
					break;
			}

			this.UsesIPPort = true;
			this.IPPort = 502;
			CommonInit();
		}
		
        // For Loading from Config file
        public ModbusDevInst(IXmlElement elem, IDeviceConfigObjectFactory factory) : base(elem, factory)
		{
			Configured = true;
			ConfiguredName = Name;
			this.UsesIPPort = true;

			// IoPort is read first because it decides which of the two attribute sets the element
			// holds.
			IoPort = elem.GetAttribute("IoPort");
			if (String.IsNullOrEmpty(IoPort))
			{
				// On a failed parse TryParse writes 0, so a missing or non-numeric NodeAddr gives
				// node 0; Retries behaves the same way.
				Int32.TryParse(elem.GetAttribute("NodeAddr"), NumberStyles.Integer, CultureInfo.InvariantCulture, out Node);
				RspToMs = elem.GetAttribute("RspToMs");
				messageIdle = elem.GetAttribute("MsgIdleMs");
				Int32.TryParse(elem.GetAttribute("Retries"), NumberStyles.Integer, CultureInfo.InvariantCulture, out retries);
				regAddrType = elem.GetAttribute("RegAddrType");
				maxDataBytes = elem.GetAttribute("MaxDataBytes");
				maxDataByteReadGap = elem.GetAttribute("MaxDataByteReadGap");
				singleRegWrites = elem.GetAttribute("WriteSingleRC");
				// Inverted on load, for example TestRegType "ON" becomes "OFF" here, and an absent
				// attribute becomes "ON".
				String tmp_combineDifferentDataTypes = elem.GetAttribute("TestRegType");
				if (tmp_combineDifferentDataTypes == "ON")
				{
					combineDifferentDataTypes = "OFF";
				}
				else
				{
					combineDifferentDataTypes = "ON";
				}
			}
			else
			{
			    // Splits host and port at the first colon, for example "host:5020" gives IPAddr
			    // "host" and IPPort 5020. A non-numeric port, or no colon at all, gives 502.
			    String ipAddrPort = elem.GetAttribute("IpAddr");
				int index = ipAddrPort.IndexOf( ':' );
				if (index != -1)
			    {
			        IPAddr = ipAddrPort.Substring(0, index);
			        index += 1; //skip over ':'
					String addr = ipAddrPort.Substring(index, ipAddrPort.Length - index);
					// index is reused here to receive the parsed port.
					if (!Int32.TryParse(addr, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
						index = 502;
					IPPort = index;
				}
				else
				{
				    IPAddr = ipAddrPort;
					this.IPPort = 502;
				}
			}
			// The role flags follow the same IoPort test used above, so a loaded bridge never also
			// counts as a CPU.
			if (String.IsNullOrEmpty(IoPort))
			{
				IsBridge = false;
				IsCPU = true;
			}
			else
			{
				IsBridge = true;
				IsCPU = false;
			}
			CommonInit();
		}
		
		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			SetAttrs(elem);
			return elem;
		}
		
		/// <summary>
		/// Both export paths add the same Modbus attributes through SetAttrs.
		/// </summary>
		public override IXmlElement ExportWithChildren(IXmlDocument doc)
		{
			IXmlElement elem = base.ExportWithChildren(doc);
			SetAttrs(elem);
			return elem;
		}
		
        /// <summary>
        /// Mirrors the XML constructor, writing either the node attributes or IoPort and IpAddr, so
        /// that reloading the element restores the same role and values.
        /// </summary>
        protected override void SetAttrs(IXmlElement elem)
		{
			elem.SetAttribute("Type", "MBM");
			elem.SetAttribute("_CSTagNames", "TRUE");

			if (String.IsNullOrEmpty(IoPort))
			{
				elem.SetAttribute("NodeAddr", Node.ToString(CultureInfo.InvariantCulture.NumberFormat));
				elem.SetAttribute("RspToMs", RspToMs);
				elem.SetAttribute("MsgIdleMs", messageIdle);
				elem.SetAttribute("Retries", Retries.ToString(CultureInfo.InvariantCulture.NumberFormat));
				elem.SetAttribute("RegAddrType", regAddrType);
				elem.SetAttribute("MaxDataBytes", maxDataBytes);
				elem.SetAttribute("MaxDataByteReadGap", maxDataByteReadGap);
				elem.SetAttribute("WriteSingleRC", singleRegWrites);
				// The inversion is undone on export, so an element loaded with TestRegType "ON" is
				// written back as "ON".
				if (combineDifferentDataTypes == "ON")
				{
					elem.SetAttribute("TestRegType", "OFF");
				}
				else
				{
					elem.SetAttribute("TestRegType", "ON");
				}

				// _GlobalDevName is written only for nodes, and only when it is non-empty.
				if (GlobalDevName != null && GlobalDevName.Length > 0)
				{
					elem.SetAttribute("_GlobalDevName", GlobalDevName);
				}
			}
			else
			{
				elem.SetAttribute("IoPort", IoPort);
				if (!String.IsNullOrEmpty(IPAddr))
				{
					// The host and port are joined as "host:port", which is the form the XML
					// constructor splits.
					elem.SetAttribute("IpAddr", IPAddr + ":" + IPPort.ToString(CultureInfo.InvariantCulture.NumberFormat));
				}
			}
		}
		
        private void CommonInit()
		{
			GetLocation();
		}

        public override String GetDefaultNamePrefix()
        {
			return "Modbus";
        }
		
		/// <summary>
		/// The argument is expected to be a ModbusDevInst; the as-cast yields null for any other
		/// type.
		/// </summary>
		public override void CopySettings(DevInst devInst)
		{
			base.CopySettings(devInst);
			ModbusDevInst tmpDev = devInst as ModbusDevInst;

			messageIdle = tmpDev.messageIdle;
			Retries = tmpDev.Retries;
			regAddrType = tmpDev.regAddrType;
			maxDataBytes = tmpDev.maxDataBytes;
			maxDataByteReadGap = tmpDev.maxDataByteReadGap;
			singleRegWrites = tmpDev.singleRegWrites;
            combineDifferentDataTypes = tmpDev.combineDifferentDataTypes;
			IoPort = tmpDev.IoPort;
		}
		
		/// <summary>
		/// MemberwiseClone shares every collection, so the copy gets new lists of cloned child
		/// devices, tags and structure definitions. Only the child devices are re-parented to the
		/// copy.
		/// </summary>
		public override object Clone()
		{
			DevInst retval = MemberwiseClone() as DevInst;

			// Need to clone DevInsts and TagInst tags.
			retval.DevInsts = new ObsConfigObjCollection<DevInst>();
			for (int i = 0; i < devInsts.Count; i++)
			{
				DevInst tmpDev = devInsts[i].Clone() as DevInst;
				tmpDev.parent = retval;
				retval.DevInsts.Add(tmpDev);
			}

			// Need to clone DevInsts and TagInst tags.
			retval.TagInsts = new ObsConfigObjCollection<TagInst>();
			for (int i = 0; i < TagInsts.Count; i++)
			{
				TagInst tmpTag = TagInsts[i].Clone() as TagInst;
				retval.TagInsts.Add(tmpTag);
			}

			retval.StructDefs = new ObsConfigObjCollection<StructDef>();
			for (int i = 0; i < StructDefs.Count; i++)
			{
				StructDef tmpStructDef = StructDefs[i].Clone() as StructDef;
				retval.StructDefs.Add(tmpStructDef);
			}

			return retval;
		}


		/// <summary>
		/// Rebuilds this device's children from the configured device at DevicePath. The flag turns
		/// away a call made while an update is already running. Each child is created through
		/// CreateAndUpdateDevice, which recurses for bridges, and is then inserted at the first
		/// index i where CompareAddresses ranks its address below UIDevices[i]; otherwise it is
		/// appended.
		/// </summary>
		public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
		{
            if (bDeviceUpdateInProgress)
            {
                return;
            }
            // The flag is set before any work is done, so re-entrant calls made through child
            // creation return at once.
            bDeviceUpdateInProgress = true;

            configuredBridge = commInterfaceInfo.GetConfig().ResolvePath(DevicePath) as DevInst;

            if (DevInsts.Count != 0)
            {
                DevInsts.Clear();
            }

            foreach (DevInst configuredChild in configuredBridge.DevInsts)
            {
                DevInst newChild;
                newChild = configuredChild.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                // Insert the newChild in device list
                // Compare Addresses

                bool bChildInserted = false;
                for (int i = 0; i < DevInsts.Count; ++i)
                {
                    if (HWObject.CompareAddresses(newChild.NetworkAddress, null,
                        UIDevices[i].NetworkAddress, null) < 0)
                    {
                        bChildInserted = true;
                        DevInsts.Insert(i, newChild);
                        break;
                    }
                }
                if (!bChildInserted)
                {
                    DevInsts.Add(newChild);
                }
            }
            bDeviceUpdateInProgress = false;
        }


		/// <summary>
		/// Makes a shallow copy under the new parent, with a fresh, empty device list. Without that
		/// fresh list, UpdateDevices on the copy would clear the original's shared list. Bridges
		/// then rebuild their children and CPU nodes enumerate their tags.
		/// </summary>
		public override DevInst CreateAndUpdateDevice(HWObject parent, IAsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{
			ModbusDevInst newChild = MemberwiseClone() as ModbusDevInst;
			newChild.parent = parent;
			newChild.bHWMismatch = hwMismatch;
			newChild.devInsts = new ObsConfigObjCollection<DevInst>();

			if (newChild.IsBridge)
			{
				newChild.UpdateDevices(commInterfaceInfo);
			}
			else if (newChild.IsCPU)
			{
				newChild.EnumerateTags(commInterfaceInfo);
			}
			return newChild;
		}

		public override void ResolveReferences(ConfigBase config)
		{
			base.ResolveReferences(config);
		}


		/// <summary>
		/// Writes the edited NetworkAddress back into the address field in use: Slot if it is not
		/// -1, otherwise IPAddr if it is non-empty, otherwise Node if it is not -1. int.Parse
		/// throws on non-numeric text. Location is then rebuilt, for example prefix "Node." with
		/// address "5" gives "Node.5", followed by Channel when one is set.
		/// </summary>
		public override bool ModifyNetworkAddress()
		{
            if (Slot != -1)
            {
                Slot = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }
            else if (!String.IsNullOrEmpty(IPAddr))
            {
                IPAddr = NetworkAddress;
            }
            else if (Node != -1)
            {
                Node = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }

			if (String.IsNullOrEmpty(Channel))
				Location = NetworkAddressPrefix + NetworkAddress;
			else
				Location = NetworkAddressPrefix + NetworkAddress + Channel;

			return true;
		}

		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			DevInst newChild = new ModbusDevInst(this, moduleInfo);
			return newChild;
		}

		/// <summary>
		/// Offers exactly one kind of submodule: a Node that is not on an IP network and not in a
		/// rack. CreateSubModule builds it through the hardware-detect constructor, which then
		/// takes the Node branch.
		/// </summary>
		public override ModuleInfo[] GetSubModuleInfo()
		{
			ModuleInfo[] modInfo = new ModuleInfo[1];

			modInfo[0] = new ModuleInfo();
			modInfo[0].isIPNetwork = false;
			modInfo[0].isInRack = false;
			modInfo[0].networkAddressPrefix = "Node.";
			modInfo[0].networkAddressText = "Node Number";
			modInfo[0].moduleType = (int)ModuleType.Node;
			modInfo[0].moduleName = "Modbus Node";

			return modInfo;

		}

		/// <summary>
		/// A device can move only under a parent with the same driver name, compared
		/// case-sensitively, and a bridge can never move.
		/// </summary>
		public override bool CanBeChildOf(HWObject futureParent)
		{
			// Legal future parents must have the same driver name
			if (String.Compare(DriverName, futureParent.DriverName) != 0)
				return false;

			if (IsBridge)
				return false;

			return true; ;
		}

		public override TagInst CreateNewTag(String name, BinaryDataType type)
		{
			return new ModbusTagInst(this, name, type);
		}

		/// <summary>
		/// Builds the tag for one element of an array tag by dropping the first dimension: dims
		/// [4,3] give a child with dims [3], and dims [4] give null, a single element. Its Modbus
		/// address is then derived from the parent tag and the subscript. If tagInst is not a
		/// ModbusTagInst, the method returns null.
		/// </summary>
		public override TagInst CreateArrayChild(DataType tagType, TagInst tagInst, String arrayName, String arrayRegName,
			ObsConfigObjCollection<StructDef> structDefs, int subscript)
		{
			ModbusTagInst tTag = tagInst as ModbusTagInst;
			if (tTag == null)
				return null;
			
			int[] newArrayDims = tagType.ArrayDims;
			int[] childArrayDims = null;

			if (newArrayDims.Length > 1)
			{
                childArrayDims = new int[newArrayDims.Length - 1];
                Array.Copy(newArrayDims, 1, childArrayDims, 0, newArrayDims.Length - 1);
			}

			ModbusTagInst newTag = new ModbusTagInst(this, arrayName, 
                new BinaryDataType(tagInst.Type.BinBaseType, tagInst.Type.StructName, tagInst.Type.ElementSize, tagInst.Type.ArrayDims));
			newTag.ResolveReferences(null, StructDefs);
			// This runs after ResolveReferences and replaces the parent's dimensions copied into
			// the type.
			newTag.Type.ArrayDims = childArrayDims;

			
			newTag.CalculateMBAddress( tTag, subscript ); 
			
			return newTag;
		}

		/// <summary>
		/// Queues address edits into compositeCmd instead of applying them directly. The method
		/// looks at every tag named like "Arr[2]" whose prefix "Arr" names an existing tag. The
		/// subscript text is converted with that tag's type. Only INT32, UINT32 and FLOAT32
		/// elements get an edit, which replaces each one with a clone whose address is
		/// recalculated; any other base type is left unchanged.
		/// </summary>
		public void GetRegAddrTypeChangeTagEdits(ConfigBase config, ICompositeEditCommand compositeCmd)
		{

            foreach (TagInst tagInst in TagInsts)
            {
                int lindex = tagInst.Name.IndexOf('[');

                if (lindex != -1)
                {
                    String structTagName = tagInst.Name.Substring(0, lindex);
                    TagInst structInst;
                    TagInsts.TryGetValue(structTagName, out structInst);

                    lindex = lindex + 1;
                    int rindex = tagInst.Name.IndexOf(']', lindex);

                    if (rindex != -1 && structInst != null)
                    {
                        String subscriptStr = tagInst.Name.Substring(lindex, rindex - lindex);
                        int subscript = TagInst.CalcArraySubscript(subscriptStr, structInst.Type);

                        switch (tagInst.Type.BaseType)
                        {
                            case ConfigBase.BaseType.INT32:
                            case ConfigBase.BaseType.UINT32:
                            case ConfigBase.BaseType.FLOAT32:
                                TagInst modifiedTag = tagInst.Clone() as TagInst;
                                // The clone's Parent is set to this device before its address is
                                // calculated.
                                modifiedTag.Parent = this;
                                modifiedTag.CalculateAddress(structInst, subscript);
                                compositeCmd.AddCommand(new EditTagInstCommand(config, this.Path, tagInst, modifiedTag, true));
                                break;
                        }
                    }
                }
            }
		}
    }

}
