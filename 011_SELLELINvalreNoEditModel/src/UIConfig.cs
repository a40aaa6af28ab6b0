using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel
{
    public class AsyncCommInterfaceInfo
    {
        public UIConfig config;
        public ICommClient commClient;
        public String username;
        public Dispatcher dispatcher;
        public OnlineCommandHandler onlineCommandHandler;

        public AsyncCommInterfaceInfo(UIConfig config, ICommClient commClient, OnlineCommandHandler onlineCommandHandler, String username, Dispatcher dispatcher)
        {
            this.config = config;
            this.commClient = commClient;
            this.onlineCommandHandler = onlineCommandHandler;
            this.username = username;
            this.dispatcher = dispatcher;
        }
    }

    /// <summary>
    /// Editing-side configuration. On top of Config it keeps the hardware port list, the automation
    /// schema tree, a name-sorted list of device tag schemas and the SFQ status map, and it works
    /// out which tags and struct defs differ between a device and its schema.
    /// </summary>
    public class UIConfig : Config
    {

        /// <summary>
        /// This is a message sent when a user functoid is created so other objects can
        /// respond to the event.
        /// </summary>
        public event EventHandler<UserFunctoidArgs> UserFunctoidCreated;

        /// <summary>
        /// This is a message sent when a user functoid is edited so other objects can
        /// respond to the event.
        /// </summary>
        public event EventHandler<UserFunctoidArgs> UserFunctoidEdited;

        /// <summary>
        /// This is a message sent when a user functoid is deleted so other objects can
        /// respond to the event.
        /// </summary>
        public event EventHandler<UserFunctoidArgs> UserFunctoidDeleted;

        /// <summary>
        /// This is object that contains information necessary to create mirror configuration objects in the Automation Adapter schema.
        /// </summary>
        readonly private UIAutomationConfig automationConfig = new UIAutomationConfig();

        /// <summary>
        /// This is the root schema element in the UI schema hierarchy.  This schema is used to programmatically transform this
        /// Configuration object model into an XML Schema that can be used to implement an Adapter that will talk to the runtime version of the TSCommServer.
        /// </summary>
        private UIAutomationSchema automationSchema = new UIAutomationSchema();

        /// <summary>
        /// This is a dictionary of the device schema objects used for tag creations
        /// </summary>
        private ObsConfigObjCollection<SELLELIN.valreNo.EditModel.UISchemas.UIDevSchema> tagLists = new ObsConfigObjCollection<SELLELIN.valreNo.EditModel.UISchemas.UIDevSchema>();

        private readonly Dictionary<string, SFQStatus> sfqStatus = new Dictionary<string, SFQStatus>();

        #region Properties
        public UIAutomationConfig AutomationConfig
        {
            get { return automationConfig; }
        }

        public UIAutomationSchema AutomationSchema
        {
            get { return automationSchema; }
            set { automationSchema = value; }
        }

        public ObsConfigObjCollection<UIDevSchema> TagLists
        {
            get { return tagLists; }
            set { tagLists = value; }
        }

        public Dictionary<string, SFQStatus> SFQStatus
        {
            get { return sfqStatus; }
        }

        #endregion

        #region Constructors

        public UIConfig()
            : base(new UIConfigObjectFactory())
        {
        }

        public UIConfig(XmlElement elem)
            : base(elem, new UIConfigObjectFactory())
        {
        }

        public UIConfig(XmlElement elem, IConfigObjectFactory factory)
            : base(elem, factory)
        {
        }

        #endregion

        #region port mapping functions

        public void InitHWPorts(Appliance appliance, LicenseActivation licenseActivation)
        {
            // Rebuilds the port list from scratch on every call. A driver that already has devices
            // is always listed even when its license is missing, so existing configuration stays
            // visible.
            automationConfig.HWPorts.Clear();

            // The supervisory controller is only listed for appliances at version 1.0.19 or later.
            if (!appliance.VersionLessThan(1, 0, 19))
            {
                automationConfig.HWPorts.Add(new SupervisoryController());
            }

            EthernetPort ethernetPort = null;
            SerialPorts serialPorts = null;
            foreach (DrvInst drvInst in DrvInsts)
            {
                switch (drvInst.GetType().Name)
                {
                    case "EthernetIPDrv":
                        if (licenseActivation.IsEthernetIPLicensed() || drvInst.DevInsts.Count > 0)
                        {
                            // The Ethernet-based drivers are gathered under one shared Ethernet
                            // Ports node, which is added after the loop so that it follows the
                            // individually added ports.
                            ethernetPort = CreateEthernetDrv(drvInst, ethernetPort);
                        }
                        break;
                    case "ModbusTcpDrv":
                        if (licenseActivation.IsModbusTCPLicensed() || drvInst.DevInsts.Count > 0)
                        {
                            ethernetPort = CreateEthernetDrv(drvInst, ethernetPort);
                        }
                        // Modbus TCP may appear under both the Ethernet and the serial node. The
                        // serial side depends only on the serial license, not on existing devices.
                        if (licenseActivation.IsModbusSerialLicensed())
                        {
                            serialPorts = CreateSerialDrv(drvInst, serialPorts);
                        }
                        break;
                    case "SiemensS7Drv":
                        if (licenseActivation.IsSiemensS7Licensed() || drvInst.DevInsts.Count > 0)
                        {
                            ethernetPort = CreateEthernetDrv(drvInst, ethernetPort);
                        }
                        break;
                    case "SiemensS7EnhDrv":
                        if (licenseActivation.IsSiemensS7EnhLicensed() || drvInst.DevInsts.Count > 0)
                        {
                            automationConfig.HWPorts.Add(drvInst);
                        }
                        break;
                    case "GETcpDrv":
                        if (licenseActivation.IsGETcpLicensed() || drvInst.DevInsts.Count > 0)
                        {
                            ethernetPort = CreateEthernetDrv(drvInst, ethernetPort);
                        }
                        break;
                    case "SerialPort":
                    case "EthernetPort":
                    case "PLCRack":
                        if (licenseActivation.IsControlLogixRackLicensed() || drvInst.DevInsts.Count > 0)
                        {
                            automationConfig.HWPorts.Add(drvInst);
                        }
                        break;
                }
            }

            // The grouped nodes are added last, and only if at least one driver created them.
            if (ethernetPort != null)
            {
                automationConfig.HWPorts.Add(ethernetPort);
            }

            if (serialPorts != null)
            {
                automationConfig.HWPorts.Add(serialPorts);
            }
        }

        private EthernetPort CreateEthernetDrv(DrvInst ethernetDrv, EthernetPort ethernetPort)
        {
            if (ethernetPort == null)
            {
                ethernetPort = new EthernetPort("Ethernet Ports");
            }

            ethernetPort.DrvInsts.Add(ethernetDrv);
            return ethernetPort;
        }

        private SerialPorts CreateSerialDrv(DrvInst serialDrv, SerialPorts serialPorts)
        {
            // The first call builds the node with one COM port per hardware port (COM1 to COMn,
            // Port values 1 to n). When there are no ports it returns null, and every later call
            // then retries the build, again getting null.
            if (serialPorts == null)
            {
                if (SerialPorts.nPorts == 0)
                {
                    return null;
                }

                serialPorts = new SerialPorts("Serial Ports");

                for (int i = 1; i <= SerialPorts.nPorts; i++)
                {
                    SerialPort serialPort = new SerialPort(serialPorts, "COM" + i);
                    serialPort.parent = serialPorts;
                    serialPort.Port = i;
                    serialPorts.DevInsts.Add(serialPort);
                }
            }

            serialPorts.DrvInsts.Add(serialDrv);
            return serialPorts;
        }

        /// <summary>
        /// Returns the first SerialPorts entry in HWPorts, or null until InitHWPorts has created
        /// one.
        /// </summary>
        public SerialPorts SerialPorts
        {
            get
            {
                foreach (DrvInst drvInst in automationConfig.HWPorts)
                {
                    if (drvInst is SerialPorts)
                    {
                        return (drvInst as SerialPorts);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// A port numbered within the hardware count replaces its COMn placeholder at position
        /// Port-1. A higher number is appended and flagged as a hardware mismatch. That appending
        /// path skips the append when there is no SerialPorts node.
        /// </summary>
        public void InsertSerialPort(DevInst devInst)
        {
            SerialPort serialPortAdapter = devInst as SerialPort;
            if (serialPortAdapter != null)
            {
                if (serialPortAdapter.Port > SerialPorts.nPorts)
                {
                    serialPortAdapter.bHWMismatch = true;
                    SerialPorts?.DevInsts.Add(devInst);
                }
                else
                {
                    var serialPorts = SerialPorts;
                    if (serialPorts != null && serialPorts.DevInsts.Count >= serialPortAdapter.Port)
                    {
                        serialPorts.DevInsts[serialPortAdapter.Port - 1] = serialPortAdapter;
                    }
                }
            }
        }

        /// <summary>
        /// Does the reverse of InsertSerialPort: a mismatched port is removed from the list, while
        /// an in-range port gets a fresh placeholder at position Port-1 so that the list keeps one
        /// entry per hardware port.
        /// </summary>
        public void RemoveSerialPort(string name)
        {
            SerialPort serialPortAdapterToRemove = null;

            SerialPorts serialPorts = SerialPorts;
            if (serialPorts == null)
            {
                return;
            }

            foreach (DevInst devInst in serialPorts.DevInsts)
            {
                if (devInst.Name == name)
                {
                    serialPortAdapterToRemove = devInst as SerialPort;
                    break;
                }
            }

            if (serialPortAdapterToRemove != null && serialPorts != null)
            {
                if (serialPortAdapterToRemove.Port > SerialPorts.nPorts)
                {
                    serialPorts.DevInsts.Remove(serialPortAdapterToRemove);
                }
                else if (serialPorts.DevInsts.Count >= serialPortAdapterToRemove.Port)
                {
                    SerialPort newSerialPort = new SerialPort(serialPorts, "COM" + serialPortAdapterToRemove.Port.ToString());
                    newSerialPort.Port = serialPortAdapterToRemove.Port;

                    serialPorts.DevInsts[serialPortAdapterToRemove.Port - 1] = newSerialPort;
                }
            }
        }

        #endregion

        #region Resolution Functions

        /// <summary>
        /// This method resolves where a particular Automation Adapter schema object exists in the configuration
        /// hierarchy for this particular configuration, and returns the matching schema object.
        /// </summary>
        /// <param name="path">The path to the schema object for which to search</param>
        /// <param name="type">The schema type used to populate the root schema.</param>
        /// <returns>The matching schema object</returns>
        public UISchema ResolveUISchema(string path, SchemaType type)
        {
            switch (type)
            {
                case SchemaType.Automation:
                    // Both an empty path and the root's own path (\ followed by its name) return
                    // the root schema itself.
                    if (path != "\\" + AutomationSchema.Name && !String.IsNullOrEmpty(path))
                        return AutomationSchema.ParseChild(path);
                    else
                        return AutomationSchema;
                case SchemaType.Prototype:
                    return ResolveUIPrototype(path);
                case SchemaType.Database:
                    return ResolveUITablesAndViews(path);
                default:
                    return ResolveUISchema(path);
            }
        }

        /// <summary>
        /// This method is used to add a device schema object to this particular configuration object.  This function is used
        /// for adding a similar object to the Automation Adapter/Adapter Connector hierarchy, as well as, adding this object to
        /// the TagList dictionary for easy look-up for tag association.
        /// </summary>
        /// <param name="tagList">The device schema object to add.</param>
        public void AddTagList(UIDevSchema tagList)
        {
            // The child index is not used. The loop inserts before the first name that compares
            // greater or equal using numeric-aware ordering, so Dev2 comes before Dev10. After an
            // insert, index still advances, but added ends the loop.
            int index = automationSchema.AddChild(tagList);
            index = 0;
            bool added = false;
            while (!added && index < TagLists.Count)
            {
                if (StringUtility.CompareNumericStrings(tagList.Name, TagLists[index].Name, true) <= 0)
                {
                    added = true;
                    TagLists.Insert(index, tagList);
                }
                index++;
            }

            if (!added)
            {
                TagLists.Add(tagList);
            }
        }

        /// <summary>
        /// This method is used to remove a device schema object from this UI configuration.
        /// </summary>
        /// <param name="name">The name of the device schema object to remove.</param>
        public void RemoveTagList(string name)
        {
            // Exceptions from removal are swallowed, so removing a name that is not there does
            // nothing.
            try
            {
                AutomationSchema.RemoveChild(name);

                if (TagLists.Contains(name))
                {
                    TagLists.Remove(name);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method fills in the data for the Config member variables from an XML configuration document.  It is used to hydrate
        /// (i.e. translate the bytes on the disk to this component object model) the UIConfiguration object.
        /// </summary>
        /// <param name="factory">The object used to create the Configuration Object members during the Import.</param>
        /// <param name="elem">The XML document used to hydrate the Configuration Object members.</param>
        public override void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            base.Import(factory, elem);

            // Device schemas live as UIDevSchema elements under the document root. The SchemaType
            // attribute picks the subclass, and a missing or unknown value gives the base
            // UIDevSchema.
            XmlNodeList tagLists = elem.SelectNodes("/TSConfig/UIDevSchema");
            foreach (XmlElement el in tagLists)
            {
                UIDevSchema tagList;
                switch (el.GetAttribute("SchemaType"))
                {
                    case "UIPLCDevSchema":
                        tagList = new UIPLCDevSchema(factory, el);
                        break;
                    case "UISLCDevSchema":
                        tagList = new UISLCDevSchema(factory, el);
                        break;
                    default://"UIDevSchema":
                        tagList = new UIDevSchema(factory, el);
                        break;
                }
                AddTagList(tagList);
            }

        }

        public override XmlElement Export(XmlDocument doc)
        {
            return base.Export(doc);
        }

        /// <summary>
        /// This method re-establishes all of the object hierarchy.  This method is used to establish connections between contained
        /// objects after hydrating the UIConfiguration object members(i.e. translate the bytes on the disk to this component object model).
        /// </summary>
        public override void ResolveReferences()
        {
            // recurse down the object hierarchy - re-establishing references
            base.ResolveReferences();

            // just resolve to Device, let it resolve the rest
            foreach (UIDevSchema uiDevSchema in TagLists)
            {
                DevInst dev;

                // A schema whose device name is not in GlobalDevs keeps its current Device and is
                // still resolved.
                if (GlobalDevs.TryGetValue(uiDevSchema.Name, out dev))
                    uiDevSchema.Device = dev;

                uiDevSchema.ResolveReferences(this, null);
            }
        }

        public ConfigObject ResolveUIDevicePath(string path)
        {
            ConfigObject device = null;
            // pathElems[0] is the text before the first '\', so paths are expected to start with
            // '\' and the driver name in slot 1. A path without any '\' makes the index access
            // throw. When no driver matches, the serial port tree is searched for the full path.
            string[] pathElems = path.Split('\\');

            if (DrvInsts.TryGetValue(pathElems[1], out DrvInst drvInst))
            {
                if (pathElems.Length == 2 || drvInst == null)
                {
                    device = drvInst;
                }
                else
                {
                    device = drvInst.ResolveUIDevicePath(pathElems);
                }
            }

            SerialPorts serialPorts = SerialPorts;
            if (device != null)
            {
                return device;
            }
            else if (serialPorts != null)
            {
                // Try to find the path on an serial device which is nested deeper in the tree
                return serialPorts.GetSerialDevice(path);
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region helpers

        public UIConfigObjectFactory UIObjectFactory
        {
            get { return this.ConfigObjectFactory as UIConfigObjectFactory; }
        }

        public bool IsDeviceNameUnique(string name)
        {
            return automationConfig.IsDeviceNameUnique(name);
        }

        /// <summary>
        /// Returns null for a constant. For a tag path, validation errors surface as exceptions.
        /// </summary>
        public TagInst ResolveTagReference(string tagPath, bool constIsAllowed, bool stringIsAllowed)
        {
            DevInst dev;
            String tagName;
            if (CheckForConstant(tagPath, constIsAllowed, stringIsAllowed, out tagName))
            {
                return null;
            }
            else
            {
                return ((validateTag(tagPath, out dev).Data as MbrTag).TagInst);
            }
        }

        /// <summary>
        /// A path without '\' or one starting with a quote counts as a constant, but only when
        /// constants are allowed. Otherwise it is a tag path and tagName takes the last segment, or
        /// the whole path if there is no '\'. Errors in the constant become ValidationException.
        /// </summary>
        public static bool CheckForConstant(string tagPath, bool constIsAllowed, bool stringIsAllowed, out string tagName)
        {
            tagName = "";
            int index = tagPath.LastIndexOf('\\');
            if ((index < 0 || tagPath[0] == '\'') && constIsAllowed)
            {
                try
                {
                    DataType dataType;
                    Util.checkConst(ref tagPath, stringIsAllowed, out dataType);
                }
                catch (Exception ex)
                {
                    throw new ValidationException(ex.Message);
                }
                return true;
            }
            else
            {
                tagName = tagPath.Substring(index + 1);
                return false;
            }
        }

        public delegate void InitProgressBarDelegate(double maxValue);
        public delegate void UpdateProgressBarDelegate();

        public class UpdateProgressBarData
        {
            public Dispatcher dispatcher;
            public InitProgressBarDelegate initProgressBarDelegate;
            public UpdateProgressBarDelegate updateProgressBarDelgate;
        }

        /// <summary>
        /// Resolves the path to the tag it would have under the current schema. The tag is recorded
        /// in newTags, and tagInstChanged is set, when the device has no tag by that name or its
        /// data type differs. Struct types are checked recursively into newStructs. A constant
        /// returns null without changing anything.
        /// </summary>
        public TagInst CreateDeviceTagInst(Dictionary<string, StructDef> newStructs, Dictionary<string, TagInst> newTags, string tagPath, bool constIsAllowed, bool stringIsAllowed, out bool tagInstChanged)
        {
            tagInstChanged = false;

            // checking for const is also used for messages, so call it from here!
            string tagName;
            if (CheckForConstant(tagPath, constIsAllowed, stringIsAllowed, out tagName))
            {
                return null;
            }

            // get the devInst from the name
            DevInst dev;
            UITagSchema schemaTag = validateTag(tagPath, out dev);

            // get the new TagInst
            TagInst tagInst = (schemaTag.Data as MbrTag).TagInst;

            // check for possible TagInst changes
            if (!dev.TagInsts.Contains(tagInst.Name) || !DataType.compareDataTypes(dev.TagInsts[tagInst.Name].Type, tagInst.Type))
            {
                tagInstChanged = true;
                if (!newTags.ContainsKey(tagInst.Path))
                {
                    newTags.Add(tagInst.Path, tagInst);
                }
            }

            // now check for possible StructDef changes
            checkStructTypeChanges(tagInst.Type, newStructs, dev);

            // return new tag
            return tagInst;
        }

        /// <summary>
        /// Attaches the struct to the device. It is recorded by path when the device has no struct
        /// by that name or the members differ. Members of struct type are then checked in turn, and
        /// a path that is already recorded is skipped.
        /// </summary>
        public static void checkStructTypeChanges(DataType newDataType, Dictionary<string, StructDef> newStructs, DevInst dev)
        {
            if (newDataType.BaseType == BaseType.STRUCT)
            {
                newDataType.StructDef.Parent = dev;

                StructDef tmpStructDef = null;
                dev.StructDefs.TryGetValue(newDataType.StructName, out tmpStructDef);

                if (!newStructs.ContainsKey(newDataType.StructDef.Path))
                {
                    if (tmpStructDef != null)
                    {
                        if (!StructDef.compareMbrs(tmpStructDef.StructMbrs, newDataType.StructDef.StructMbrs))
                        {
                            newStructs.Add(newDataType.StructDef.Path, newDataType.StructDef);
                        }
                    }
                    else
                    {
                        newStructs.Add(newDataType.StructDef.Path, newDataType.StructDef);
                    }
                }

                // recurse down
                for (int ii = 0; ii < newDataType.StructDef.StructMbrs.Count; ++ii)
                {
                    checkStructTypeChanges(newDataType.StructDef.StructMbrs[ii].Type, newStructs, dev);
                }
            }
        }

        /// <summary>
        /// Recursively checks the tag path which is made up of a string of struct and array tag references separated
        /// by the '\' character.
        /// </summary>
        /// <param name="Parent">UITagSchema element that contains a child with a tag path from tagName</param>
        /// <param name="tagName">Tag section to resolve</param>
        /// <param name="index">Index to a tagName string that we are resolving</param>
        /// <param name="devSchema">UIDev containing the tags tat we are resolving</param>
        /// <param name="dev">Device instance that the tags are validated to align with</param>
        private static UITagSchema checkValidation(UITagSchema Parent, string[] tagName, int index, UIDevSchema devSchema, DevInst dev)
        {
            // Defaults to a single empty entry so that the length-2 subscript test further down
            // fails for indirectly addressed segments, which are never split.
            string[] parsedName = { "" };

            // Check for an indirectly addressed tag of format IndexToStringTag(numIndex).rest of the tag name
            if ((tagName[index].StartsWith("O") || tagName[index].StartsWith("I")) && devSchema is UISLCDevSchema)
            {
                // Turn the next index to an indexed string index branch in the tree to a map tag to the full tag string as defined
                // by the first index to the string producing tag (ex I\Core0 will map Core0.IP.PHYSNEIGHB[0].SHA256
                // to the tag IP.PHYSNEIGHB[0].SHA256)
                tagName[++index] = tagName[index - 1] + "." + tagName[index];
            }
            else
            {
                // A segment such as Arr[2,3] splits into the name and the subscripts, and the name
                // is written back into tagName so that later lookups and error messages use the
                // bare name. Without an array indicator parsedName has length 1, and the subscript
                // check below is skipped.
                parsedName = tagName[index].Split(devSchema.ArrayIndicator);
                tagName[index] = parsedName[0];
            }

            UITagSchema tag = null;
            if (Parent != null)
            {
                // Make sure that the previous tag in the tag path resolved to a struct
                IEnumerable<StructMbr> structNames = from m in devSchema.StructDefs[Parent.Data.Type.StructName].StructMbrs
                                                     where m.Name == tagName[index]
                                                     select m;
                if (structNames == null || structNames.Count() != 1)
                {
                    // When the device still has a tag by this combined name, the schema no longer
                    // matches the stored device, so InvalidObjectException is thrown in place of a
                    // user-facing validation error.
                    if (dev.TagInsts.Contains(Parent.Name + "." + tagName[index]))
                    {
                        throw new InvalidObjectException();
                    }
                    else
                    {
                        throw new ValidationException("The struct member " + tagName[index] + " was not found in " + Parent.Name);
                    }
                }
            }

            // Find the UITagSchema for the top tag in the tag path, or if the Parent UITagSchema is given, find its child for the name
            // at tagName[index]
            if (index == 0 || Parent == null)
            {
                tag = devSchema.FindChild(tagName[index]) as UITagSchema;
            }
            else
            {
                tag = Parent.FindChild(tagName[index]) as UITagSchema;
            }

            // Check to see if we found the tag - if not this may be a string tag with a name instead of struct def member seperated by '.'
            // If so, concatenate the tagName's and look up that tag
            if (tag == null)
            {
                // Tries longer and longer dotted names built from the following segments, so a tag
                // whose own name contains '.' resolves as well as a struct member does. index
                // moves with each segment used, so the recursion starts after the last segment
                // that was consumed.
                string tagName2 = tagName[index];
                for (int k = index + 1; k < tagName.Length; k++)
                {
                    parsedName = tagName[k].Split(devSchema.ArrayIndicator);
                    string tagName1 = parsedName[0];

                    tagName2 = tagName2 + "." + tagName1;

                    tag = devSchema.FindChild(tagName2) as UITagSchema;
                    index++;

                    if (tag != null)
                    {
                        break;
                    }
                }

                // if we still didn't find the tag, get the hell out of dodge
                if (tag == null)
                {
                    if (dev.TagInsts.Contains(tagName[index]))// To catch upgrade issues.
                    {
                        throw new InvalidObjectException();
                    }
                    else
                    {
                        throw new ValidationException("Invalid path: " + dev.Name + "\\" + String.Join(".", tagName));
                    }
                }
            }

            // If we are not at the last tag (i.e. this is a struct reference, make sure that there is a member struct and not just a string
            if (index != tagName.Length - 1)
            {
                // check for valid member struct
                if (tag.Data.Type.BaseType != BaseType.STRUCT || !devSchema.StructDefs.Contains(tag.Data.Type.StructName))
                {
                    // To catch upgrade issues
                    if (dev.StructDefs.Contains(tag.Data.Type.StructName))
                    {
                        throw new InvalidObjectException();
                    }
                    else
                    // Original error, if the tag is not found in the cache
                    {
                        throw new ValidationException("A member struct was not found for tag " + tag.Name);
                    }
                }
            }

            // check for valid array indices
            int[] tagDims = tag.Data.Type.ArrayDims;
            // Subscripts are only checked when the segment had exactly one array indicator. Every
            // subscript must be an integer within its dimension, and there may not be more
            // subscripts than the tag has dimensions. For an octal-indexed tag, 10 becomes 8
            // before the bounds check.
            if (parsedName.Length == 2)
            {
                parsedName[1] = parsedName[1].TrimEnd(']');
                parsedName = parsedName[1].Split(',');
                if (tagDims != null && parsedName.Length <= tagDims.Length)
                {
                    for (int tagDimsIdx = 0; tagDimsIdx < parsedName.Length; ++tagDimsIdx)
                    {
                        int index2;

                        // check for numeric indices
                        if (!(Int32.TryParse(parsedName[tagDimsIdx], NumberStyles.Integer, CultureInfo.InvariantCulture, out index2)))
                        {
                            throw new ValidationException("The array subscript for " + tagName[index] + " is invalid!");
                        }

                        // See if this is base 8 indexed...if so convert.
                        if (devSchema.IndexIsOctal(tag.Name))
                        {
                            index2 = NumericalUtility.octalToDecimal(index2);
                        }

                        // check for valid array elements
                        if (index2 >= tagDims[tagDimsIdx] || index2 < 0)
                        {
                            if (dev.TagInsts.Contains(tag.Data.Name) && !(ArrayUtility<int>.isEqual(dev.TagInsts[tag.Data.Name].Type.ArrayDims, tagDims)))
                                throw new InvalidObjectException();
                            else
                                throw new ValidationException("The subscript " + index2.ToString() + " is outside the array dimensions!");
                        }
                    }
                }
                else
                {
                    if (dev.TagInsts.Contains(tag.Data.Name) && !(ArrayUtility<int>.isEqual(dev.TagInsts[tag.Data.Name].Type.ArrayDims, tagDims)))
                        throw new InvalidObjectException();
                    else
                        throw new ValidationException("There are too many array dimensions for the array " + tagName[index]);
                }

                // Walks down one child per subscript, so for [2,3] the result is the element
                // schema for 2 and then 3, not the array tag.
                UITagSchema tempTag = tag;
                for (int j = 0; j < parsedName.Length; j++)
                {
                    tempTag = tempTag.FindChild(parsedName[j].ToString()) as UITagSchema;
                }

                tag = tempTag;
            }

            // recursively dig into the tag schema until we hit the member tag (the last one in the string)
            if (index < tagName.Length - 1)
            {
                return checkValidation(tag, tagName, index + 1, devSchema, dev);
            }
            else
            {
                return tag;
            }
        }

        public UITagSchema validateTag(string tagPath)
        {
            DevInst dev;
            return validateTag(tagPath, out dev);
        }

        /// <summary>
        /// Validates the entire device point tag path given by the given string.
        /// Throws an exception in case the path is not valid.
        /// </summary>
        /// <param name="tagPath">Entire path from Device to point</param>
        /// <param name="dev">Device instance upon validation, the DevInst for the given tagPath is returned</param>
        /// <returns>UITagSchema for the given tag path if found and valid</returns>
        public UITagSchema validateTag(string tagPath, out DevInst dev)
        {
            // find index of start of tag name
            string restOfPath = GetDevInstFromTagPath(tagPath, out dev);

            UIDevSchema devSchema;
            if (TagLists.Contains(dev.Name))
                devSchema = TagLists[dev.Name] as UIDevSchema;
            else
                throw new ValidationException("The device " + dev.Name + " no longer exists!");

            UITagSchema tag = devSchema.ParseChild(restOfPath) as UITagSchema;
            if (tag == null)
            {
                throw new ValidationException("Invalid tag: " + tagPath);
            }

            if (dev.TagInsts.Contains(tag.TagInst.Name) &&
                !dev.CanEditTags &&
                !DataType.compareDataTypes(tag.TagInst.Type, dev.TagInsts[tag.TagInst.Name].Type))
                throw new InvalidObjectException();

            return tag;
        }

        /// <summary>
        /// Checks all of the tags for the given DevInst instance for changes so that we can update their underlying
        /// dat files.
        /// </summary>
        /// <param name="devName"> name of the dev instance we are checking</param>
        /// <param name="ChangedTags"> all taginsts that changed</param>
        /// <param name="DeletedTags"> all taginsts that have been deleted</param>
        /// <param name="NewStructs"> all the newly created StructDefs</param>
        /// <param name="ChangedStructs"> all the structdefs that have changed</param>
        /// <param name="DeletedStructs">all the structdefs that have been deleted</param>
        public void CheckForTagAndStructDefChanges(string devName, out Dictionary<string, TagInst> ChangedTags, out Dictionary<string, TagInst> DeletedTags, out Dictionary<string, StructDef> NewStructs, out Dictionary<string, StructDef> ChangedStructs, out Dictionary<string, StructDef> DeletedStructs, UpdateProgressBarData updateProgressBarData)
        {
            // clear out all the dictionaries
            ChangedTags = new Dictionary<string, TagInst>();
            DeletedTags = new Dictionary<string, TagInst>();
            NewStructs = new Dictionary<string, StructDef>();
            ChangedStructs = new Dictionary<string, StructDef>();
            DeletedStructs = new Dictionary<string, StructDef>();

            // get the device we're interested in
            DevInst dev;
            UIDevSchema DevUITagSchema;
            if (GlobalDevs.TryGetValue(devName, out dev) && TagLists.TryGetValue(devName, out DevUITagSchema))
            {
                // Progress updates are posted asynchronously at background priority, so the UI may
                // lag behind the scan. The initial maximum is the device's tag count, with one
                // tick per tag.
                if (updateProgressBarData != null)
                    updateProgressBarData.dispatcher.BeginInvoke(DispatcherPriority.Background, (InitProgressBarDelegate)updateProgressBarData.initProgressBarDelegate, dev.TagInsts.Count);

                foreach (var tagInst in dev.TagInsts)
                {
                    if (updateProgressBarData != null)
                        updateProgressBarData.dispatcher.BeginInvoke(DispatcherPriority.Background, (UpdateProgressBarDelegate)updateProgressBarData.updateProgressBarDelgate);

                    var tagSchema = DevUITagSchema.ParseChild(tagInst.Name) as UITagSchema;

                    TagInst newTag = null;

                    // past this point will only check for changes amongst the tagInsts and struct defs
                    if (tagSchema == null)
                    {
                        DeletedTags.Add(tagInst.Path, tagInst);
                    }
                    else
                    {
                        newTag = tagSchema.GetTagInst();
                        newTag.Parent = dev;

                        // if this tag has a struct  
                        if (tagInst.Type.StructDef != null && newTag.Type.StructDef != null)
                        {
                            if (tagInst.Type.StructName != newTag.Type.StructName ||
                                !StructDef.compareMbrs(tagInst.Type.StructDef.StructMbrs, newTag.Type.StructDef.StructMbrs))
                            {
                                ChangedTags.Add(newTag.Path, newTag);
                                AddNewStruct(dev, DevUITagSchema, newTag.Type.StructName, NewStructs);
                            }
                        }
                        // here we have new dev def with a production line tag for an existing device
                        else if (tagInst.Type.StructDef == null && newTag.Type.StructDef != null)
                        {
                            ChangedTags.Add(newTag.Path, newTag);
                            AddNewStruct(dev, DevUITagSchema, newTag.Type.StructName, NewStructs);
                        }
                        // here we have a new dev def going from a production line tag to a point tag
                        else if (tagInst.Type.StructDef != null && newTag.Type.StructDef == null)
                        {
                            ChangedTags.Add(newTag.Path, newTag);
                        }
                        else if (tagInst.Type.BaseType != newTag.Type.BaseType)
                        {
                            ChangedTags.Add(newTag.Path, newTag);
                        }
                    }
                }

                // now check out all of the new structDefs
                foreach (var structDef in dev.StructDefs)
                {
                    CheckForStructChange(dev, DevUITagSchema, structDef, NewStructs, ChangedStructs, DeletedStructs);
                }
            }
        }

        /// <summary>
        /// Sorts one struct def into deleted (no longer in the schema), new, or changed (members
        /// differ), then recurses into the schema version's struct members. Deleted and changed
        /// entries are keyed by path, new ones by name.
        /// </summary>
        void CheckForStructChange(DevInst dev, UIDevSchema devUITagSchema, StructDef sd, Dictionary<string, StructDef> newStructs, Dictionary<string, StructDef> changedStructs, Dictionary<string, StructDef> deletedStructs)
        {

            sd.Parent = dev;
            // resolve to the UIschemadefs
            StructDef uiSd = null;
            if (devUITagSchema.StructDefs.Contains(sd.Name))
            {
                uiSd = devUITagSchema.StructDefs[sd.Name];
            }

            //check to see if this structdef is no longer necessary
            if (uiSd == null)
            {
                if (!deletedStructs.ContainsKey(sd.Path))
                {
                    deletedStructs.Add(sd.Path, sd);
                }
            }
            // check to see if the struct def is new
            else if (!dev.StructDefs.Contains(sd.Name))
            {
                uiSd.Parent = dev;
                if (!newStructs.ContainsKey(sd.Name))
                {
                    newStructs.Add(sd.Name, uiSd);
                }
            }
            else if (!StructDef.compareMbrs(sd.StructMbrs, uiSd.StructMbrs))
            {
                uiSd.Parent = dev;
                if (!changedStructs.ContainsKey(sd.Path))
                {
                    changedStructs.Add(sd.Path, uiSd);
                }
            }

            // recurse down
            if (uiSd != null)
            {
                foreach (StructMbr mbr in uiSd.StructMbrs)
                {
                    if (mbr.Type.StructDef != null)
                    {
                        CheckForStructChange(dev, devUITagSchema, mbr.Type.StructDef, newStructs, changedStructs, deletedStructs);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the schema's struct by name unless the device already has it, then repeats for
        /// every struct-typed member, so that nested types are created too. A name that the schema
        /// does not define is ignored.
        /// </summary>
        void AddNewStruct(DevInst dev, UIDevSchema DevUITagSchema, string structName, Dictionary<string, StructDef> NewStructs)
        {
            // add the new struct and then go through the struct and make sure that all of the member structs are defined
            StructDef sd;
            if (DevUITagSchema.StructDefs.TryGetValue(structName, out sd))
            {
                sd.Parent = dev;
                if (!dev.StructDefs.Contains(structName) && !NewStructs.ContainsKey(structName))
                {
                    NewStructs.Add(structName, sd);
                }
                foreach (StructMbr mbr in sd.StructMbrs)
                {
                    if (mbr.Type.BaseType == Config.BaseType.STRUCT &&
                        mbr.Type.StructDef != null)
                    {
                        AddNewStruct(dev, DevUITagSchema, mbr.Type.StructDef.Name, NewStructs);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the detected differences into one composite command, in this order: new structs
        /// are created first, changed structs are deleted and created again, unused structs are
        /// deleted, and tags are then edited or deleted, so that a tag edit comes after the structs
        /// it uses exist. The config parameter is not used.
        /// </summary>
        public void GetTagAndStructDefChangeEdits(string devName, CompositeEditCommand compositeCmd, UIConfig config, out Dictionary<string, TagInst> ChangedTags, out Dictionary<string, StructDef> ChangedStructs, UpdateProgressBarData updateProgressBarData)
        {
            // first do the checking
            Dictionary<string, TagInst> DeletedTags;
            Dictionary<string, StructDef> newStructs;
            Dictionary<string, StructDef> DeletedStructs;
            CheckForTagAndStructDefChanges(devName, out ChangedTags, out DeletedTags, out newStructs, out ChangedStructs, out DeletedStructs, updateProgressBarData);

            // Create commands to create the new structs
            foreach (var pair in newStructs)
            {
                compositeCmd.AddCommand(new CreateStructDefCommand(ConfigVersion, pair.Value.Parent.Path, pair.Value));
            }

            // create commands to replace changed structs
            foreach (var pair in ChangedStructs)
            {
                // first remove the old struct
                compositeCmd.AddCommand(new DeleteStructDefCommand(this, pair.Value.Parent.Path, pair.Value.Name));

                // now create the new one
                compositeCmd.AddCommand(new CreateStructDefCommand(ConfigVersion, pair.Value.Parent.Path, pair.Value));
            }

            // create commands to delete the old structs
            foreach (var pair in DeletedStructs)
            {
                compositeCmd.AddCommand(new DeleteStructDefCommand(this, pair.Value.Parent.Path, pair.Value.Name));
            }

            // create commands for the changed tags
            foreach (var pair in ChangedTags)
            {
                // Passes the device's current tag, looked up by name, as the old value and the new
                // tag from the schema as the replacement.
                compositeCmd.AddCommand(new EditTagInstCommand(this, pair.Value.Parent.Path, pair.Value.Parent.TagInsts[pair.Value.Name], pair.Value, true));
            }

            // create commands for the deleted tags
            foreach (var pair in DeletedTags)
            {
                compositeCmd.AddCommand(new DeleteTagInstCommand(this, pair.Value.Parent.Path, pair.Value));
            }
        }

        /// <summary>
        /// Go through each of the Sfq messagePaths and create the proper triggerschema templates associated with them.  
        /// These triggerschema templates will be used as input to the protocoland screen and the proper triggerschema will be created.
        /// </summary>
        /// <param name="paths">The message paths to create trigger schemas for</param>
        /// <param name="triggers">The triggers collection that receives the created triggers</param>
        public void GenerateDependentTriggerSchemas(Dictionary<string, MessagePath> paths, Dictionary<string, Trigger> triggers)
        {
            foreach (KeyValuePair<string, MessagePath> pair in paths)
            {
                // Each path's triggers are copied into new trigger objects that point at this
                // message path. A key already present in triggers is skipped, so the first path
                // wins.
                Dictionary<string, Trigger> pathTriggers = GetMessagePathTriggers(new UIConfigObjectFactory(), "", pair.Value.Path, pair.Value);
                foreach (KeyValuePair<string, Trigger> pairTrigs in pathTriggers)
                {
                    if (!triggers.ContainsKey(pairTrigs.Key))
                    {
                        UIConfigObjectFactory factory = new UIConfigObjectFactory();
                        Trigger t = factory.CreateTrigger(pairTrigs.Value.Adapter, pairTrigs.Value.GetTriggerType());
                        t.CopySettings(pairTrigs.Value);
                        t.ReplaceMessagePathReference(pair.Value.Path, pair.Value);
                        triggers.Add(t.Path, t);
                        // When schema generation fails validation, the trigger is still kept, but
                        // without a schema.
                        try
                        {
                            t.CreateSchema(this);
                        }
                        catch (ValidationException)
                        {
                            t.Schema = null;
                        }
                    }
                }
            }
        }

        #endregion helpers

        #region file load recovery

        public bool CheckForFunctoidNameUsed(string name)
        {
            return UserFunctoids.ContainsKey(name);
        }

        public bool CheckForNestedFunctoidNameUsed(string name)
        {
            return ListOfNestedUserFunctoids.Contains(name);
        }

        #endregion file load recovery

        /// <summary>
        /// Helper function that sends an event to whoever is registered for it
        /// </summary>
        /// <param name="et">The type of event we are interested in firing</param>
        /// <param name="functoidName">Name of the functoid that we wish to fire this event for</param>
        public void FireUserFunctoidEvent(UserFunctoidEventType et, string functoidName)
        {
            // Each event type is raised only when it has subscribers. Unknown types do nothing.
            switch (et)
            {
                case UserFunctoidEventType.Created:
                    if (UserFunctoidCreated != null)
                    {
                        UserFunctoidCreated(this, new UserFunctoidArgs(et, functoidName));
                    }
                    break;
                case UserFunctoidEventType.Deleted:
                    if (UserFunctoidDeleted != null)
                    {
                        UserFunctoidDeleted(this, new UserFunctoidArgs(et, functoidName));
                    }
                    break;
                case UserFunctoidEventType.Edited:
                    if (UserFunctoidEdited != null)
                    {
                        UserFunctoidEdited(this, new UserFunctoidArgs(et, functoidName));
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
