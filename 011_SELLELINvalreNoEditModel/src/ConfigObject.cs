/*
 * Provides a base for configuration objects that carry a name, a validity flag with a reason, and
 * opaque extra data, raising PropertyChanged only when a value actually changes and saving or
 * restoring the name and validity as XML attributes. A factory turns XML elements into concrete
 * configuration objects by reading a "Type" attribute, or "SchemaType", or the element name, and
 * choosing the class to build. Most of the objects it builds get the factory itself so they can
 * create their own children through it. A control/status settings class reads and writes
 * method-dependent attributes and, when tag instances are generated, checks the shape, base type
 * and writeability of the control and status tags it resolves through a UIConfig.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel {
    /// <summary>
    /// Base for editable configuration items; subclasses read their own attributes in their
    /// XmlElement constructors and add them to the element returned by Export.
    /// </summary>
    public abstract class ConfigObject : System.ICloneable, INotifyPropertyChanged, IXMLExportable {
        /// <summary>
        /// Starts true, and Export writes "_Valid" only when it is false, so an element without
        /// that attribute loads as valid.
        /// </summary>
        private bool isValid = true;
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                // The equality check keeps PropertyChanged quiet when the same value is assigned
                // again.
                if (isValid != value)
                {
                    isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Starts null, but the XML constructor assigns GetAttribute's result, which is an empty
        /// string when the attribute is absent; Export skips both null and empty.
        /// </summary>
        private string reasonInvalid = null;
        public string ReasonInvalid
        {
            get
            {
                return reasonInvalid;
            }
            set
            {
                if (reasonInvalid != value)
                {
                    reasonInvalid = value;
                    OnPropertyChanged("ReasonInvalid");
                }
            }
        }

        /// <summary>
        /// Protected so subclasses can set the name directly, which raises no PropertyChanged,
        /// unlike the Name setter.
        /// </summary>
        protected string m_name;
        /// <summary>
        /// Held only in memory: neither the XML constructor nor Export reads or writes it.
        /// </summary>
        private object m_extData;

        public event PropertyChangedEventHandler PropertyChanged;

        // default constructor, avoids having to define one (since defining
        // a constructor that takes an XmlElement would disable the creation
        // of this constructor)
        public ConfigObject() {
        }

        /// <summary>
        /// Goes through the virtual Name setter, so a subclass override of Name runs here, before
        /// the subclass constructor body has run.
        /// </summary>
        public ConfigObject(String name) {
            Name = name;
        }

        /// <summary>
        /// Name and ReasonInvalid are written straight to their fields, while IsValid goes through
        /// its setter; bool.Parse accepts "True" or "False" in any case and throws FormatException
        /// for other text, so "_Valid" written by Export round-trips.
        /// </summary>
        public ConfigObject(XmlElement elem) {
            m_name = elem.GetAttribute("Name");
            string validAtt = elem.GetAttribute("_Valid");
            if (!string.IsNullOrEmpty(validAtt))
            {
                IsValid = bool.Parse(validAtt);
            }
            reasonInvalid = elem.GetAttribute("ReasonInvalid");
        }

        /// <summary>
        /// Builds a new element but does not attach it to doc; the caller must append it;
        /// subclasses that override it add their own attributes to the element this returns.
        /// </summary>
        public virtual XmlElement Export(String elemName, XmlDocument doc) {
            XmlElement elem = doc.CreateElement(elemName);

            elem.SetAttribute("Name", Name);

            // Only the invalid case is written: a valid object produces no "_Valid" attribute, and
            // an invalid one produces _Valid="False" from bool.ToString.
            if (!IsValid)
            {
                elem.SetAttribute("_Valid", IsValid.ToString());
            }
            if (!string.IsNullOrEmpty(reasonInvalid))
            {
                elem.SetAttribute("ReasonInvalid", reasonInvalid);
            }            

            return elem;
        }

        /// <summary>
        /// The overload without an element name throws unless a subclass overrides it, as
        /// ControlStatus does.
        /// </summary>
        public virtual XmlElement Export(XmlDocument doc) {
            throw new NotImplementedException();
        }

        public virtual String Name {
            get {
                return m_name;
            }

            set {
                if (value != m_name) {
                    m_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// For object operands != compares references, so assigning an equal value in a different
        /// instance, such as a second boxed int 5, still raises PropertyChanged.
        /// </summary>
        public virtual object ExtendedData {
            get {
                return m_extData;
            }

            set {
                if (m_extData != value) {
                    m_extData = value;
                    OnPropertyChanged("ExtendedData");
                }
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares ExtendedData and other reference
        /// fields, and the compiler-generated field behind PropertyChanged is copied too, so the
        /// clone starts with the same subscribers.
        /// </summary>
        public virtual object Clone() {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// CallerMemberName fills propName with the calling member's name when no argument is
        /// given; the handler is copied to a local so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propName = null) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are removed from builds where DEBUG is
        /// not defined; it uses reflection to look up a public property with the given name and
        /// throws ArgumentException if there is none.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyProperty(string property) {
            Type type = this.GetType();

            if (type.GetProperty(property) == null) {
                throw new ArgumentException("Property \"" + property + "\" does not exist in type " + type.Name + "!");
            }
            return;
        }

        /// <summary>
        /// Returns Name, which is null for an object made with the parameterless constructor and
        /// never given a name.
        /// </summary>
        public override string ToString() {
            return Name;
        }
    }
    /// <summary>
    /// Every Create method is virtual, so a derived factory can replace how one kind of element is
    /// built and keep the rest; the "Type" strings matched here are the values stored in saved XML.
    /// </summary>
    public class ConfigObjectFactory : IConfigObjectFactory {
        public virtual DrvInst CreateDrvInst(XmlElement elem) {
            return new DrvInst(elem, this);
        }

        /// <summary>
        /// Any unmatched value, including an absent "Type" attribute, which reads as an empty
        /// string, gives a CLXBPDevInst.
        /// </summary>
        public virtual DevInst CreateDevInst(XmlElement elem) {
            string type = elem.GetAttribute("Type");
            switch (type) {
                case "SiemensS7":
                    return new DeviceClasses.SiemensS7DevInst(elem, this);
                case "SiemensS7Enh":
                    return new DeviceClasses.SiemensS7EnhDevInst(elem, this);
                case "MBM":
                    return new DeviceClasses.ModbusDevInst(elem, this);
                case "MBMSerial":
                    return new DeviceClasses.ModbusSerialDevInst(elem, this);
                case "GETCP":
                    return new DeviceClasses.GETcpDevInst(elem, this);
                default: // CLX
                    return new DeviceClasses.CLXBPDevInst(elem, this);
            }
        }

        /// <summary>
        /// Only four type strings get device-specific tag classes; any other value, including an
        /// absent attribute, yields a plain TagInst, which is built without the factory.
        /// </summary>
        public virtual TagInst CreateTagInst(XmlElement elem) {
            string type = elem.GetAttribute("Type");
            if (type == "SiemensS7") {
                return new DeviceClasses.SiemensS7TagInst(elem);
            }
            else if (type == "SiemensS7Enh") {
                return new DeviceClasses.SiemensS7EnhTagInst(elem);
            }
            else if (type == "MBM") {
                return new DeviceClasses.ModbusTagInst(elem);
            }
            else if (type == "GETCP") {
                return new DeviceClasses.GETcpTagInst(elem);
            }
            else {
                return new TagInst(elem);
            }
        }

        /// <summary>
        /// Only the two Siemens type strings get their own member classes; every other value,
        /// including none, gives a plain StructMbr.
        /// </summary>
        public virtual StructMbr CreateStructMbr(XmlElement elem) {
            string type = elem.GetAttribute("Type");
            if (type == "SiemensS7") {
                return new DeviceClasses.SiemensS7StructMbr(elem);
            }
            else if (type == "SiemensS7Enh") {
                return new DeviceClasses.SiemensS7EnhStructMbr(elem);
            }
            else {
                return new StructMbr(elem);
            }
        }

        /// <summary>
        /// The stored type string need not match the class name: "PLCAdapter" builds an
        /// AutomationAdapter. An unrecognised or missing type throws a plain Exception rather than
        /// a ConfigException.
        /// </summary>
        public virtual Adapters.Adapter CreateAdapter(Project project, XmlElement elem) {
            string type = elem.GetAttribute("Type");
            switch (type) {
                case "FtpAdapter":
                    return new Adapters.FtpAdapter(project, this, elem);
                case "PLCAdapter":
                    return new Adapters.AutomationAdapter(project, this, elem);
                case "MsSqlAdapter":
                    return new Adapters.MsSqlAdapter(project, this, elem);
                case "MySqlAdapter":
                    return new Adapters.MySqlAdapter(project, this, elem);
                case "PostgreSqlAdapter":
                    return new Adapters.PostgreSqlAdapter(project, this, elem);
                case "OracleAdapter":
                    return new Adapters.OracleAdapter(project, this, elem);
                case "DB2Adapter":
                    return new Adapters.DB2Adapter(project, this, elem);
                case "iDB2Adapter":
                    return new Adapters.iDB2Adapter(project, this, elem);
                case "zDB2Adapter":
                    return new Adapters.zDB2Adapter(project, this, elem);
                case "TCPAdapter":
                    return new Adapters.TCPAdapter(project, this, elem);
                case "SmtpAdapter":
                    return new Adapters.SmtpAdapter(project, this, elem);
                case "MqttAdapter":
                    return new Adapters.MqttAdapter(project, this, elem);
                case "CouchDBAdapter":
                    return new Adapters.CouchDBAdapter(project, this, elem);
                case "MongoDBAdapter":
                    return new Adapters.MongoDBAdapter(project, this, elem);
                case "AccessAdapter":
                    return new Adapters.AccessAdapter(project, this, elem);
                case "JmsAdapter":
                    return new Adapters.JmsAdapter(project, this, elem);
                case "JmsOWLAdapter":
                    return new Adapters.JmsOWLAdapter(project, this, elem);
                case "JmsAMQAdapter":
                    return new Adapters.JmsAMQAdapter(project, this, elem);
                case "JmsXMSAdapter":
                    return new Adapters.JmsXMSAdapter(project, this, elem);
                case "MsMqAdapter":
                    return new Adapters.MsMqAdapter(project, this, elem);
                case "WmqAdapter":
                    return new Adapters.WmqAdapter(project, this, elem);
                case "WSAdapter":
                    return new Adapters.WSAdapter(project, this, elem);
                case "WSClientAdapter":
                    return new Adapters.WSClientAdapter(project, this, elem);
                case "RESTWSClientAdapter":
                    return new Adapters.RESTWSClientAdapter(project, this, elem);
                case "RESTWSAdapter":
                    return new Adapters.RESTWSAdapter(project, this, elem);
                case "RESTClientAdapter":
                    return new Adapters.RESTClientAdapter(project, this, elem);
                default:
                    throw new Exception("Unknown adapter type: " + type);
            }
        }

        /// <summary>
        /// Endpoints get their owning adapter rather than the factory; an unrecognised or missing
        /// type throws a plain Exception.
        /// </summary>
        public virtual Adapters.Endpoint CreateEndpoint(Adapters.Adapter adapter, XmlElement elem) {
            string type = elem.GetAttribute("Type");
            switch (type) {
                case "FtpEndpoint":
                    return new Adapters.FtpEndpoint(adapter, elem);
                case "MqttEndpoint":
                    return new Adapters.MqttEndpoint(adapter, elem);
                case "MsSqlEndpoint":
                    return new Adapters.MsSqlEndpoint(adapter, elem);
                case "MySqlEndpoint":
                    return new Adapters.MySqlEndpoint(adapter, elem);
                case "PostgreSqlEndpoint":
                    return new Adapters.PostgreSqlEndpoint(adapter, elem);
                case "OracleEndpoint":
                    return new Adapters.OracleEndpoint(adapter, elem);
                case "DB2Endpoint":
                    return new Adapters.DB2Endpoint(adapter, elem);
                case "iDB2Endpoint":
                    return new Adapters.iDB2Endpoint(adapter, elem);
                case "zDB2Endpoint":
                    return new Adapters.zDB2Endpoint(adapter, elem);
                case "PLCEndpoint":
                    return new Adapters.PLCEndpoint(adapter, elem);
                case "SmtpEndpoint":
                    return new Adapters.SmtpEndpoint(adapter, elem);
                case "TCPEndpoint":
                    return new Adapters.TCPEndpoint(adapter, elem);
                case "CouchDBEndpoint":
                    return new Adapters.CouchDBEndpoint(adapter, elem);
                case "MongoDBEndpoint":
                    return new Adapters.MongoDBEndpoint(adapter, elem);
                case "AccessEndpoint":
                    return new Adapters.AccessEndpoint(adapter, elem);
                case "JmsEndpoint":
                    return new Adapters.JmsEndpoint(adapter, elem);
                case "JmsOWLEndpoint":
                    return new Adapters.JmsOWLEndpoint(adapter, elem);
                case "JmsAMQEndpoint":
                    return new Adapters.JmsAMQEndpoint(adapter, elem);
                case "JmsXMSEndpoint":
                    return new Adapters.JmsXMSEndpoint(adapter, elem);
                case "WmqEndpoint":
                    return new Adapters.WmqEndpoint(adapter, elem);
                case "MsMqEndpoint":
                    return new Adapters.MsMqEndpoint(adapter, elem);
                case "WSClientEndpoint":
                    return new Adapters.WSClientEndpoint(adapter, elem);
                case "RESTWSClientEndpoint":
                    return new Adapters.RESTWSClientEndpoint(adapter, elem);
                case "RESTClientEndpoint":
                    return new Adapters.RESTClientEndpoint(adapter, elem);
                default:
                    throw new Exception("Unknown endpoint type: " + type);
            }
        }

        public virtual Operation CreateOperation(XmlElement elem) {
            return new Operation(elem);
        }

        /// <summary>
        /// The element name is checked first, so a &lt;TagGroup&gt; element always becomes a
        /// TagGroup whatever its Type attribute says, and any other element with Type="TagGroup"
        /// does too; unknown types throw ConfigException.
        /// </summary>
        public virtual Schema CreateSchema(XmlElement elem) {
            string elemName = elem.Name;

            if (elemName == "TagGroup") {
                return new TagGroup(this, elem);
            }

            string type = elem.GetAttribute("Type");
            switch (type) {
                case "AsciiSchema":
                    return new AsciiSchema(this, elem);
                case "BinarySchema":
                    return new BinarySchema(this, elem);
                case "DBSchema":
                    return new DBSchema(this, elem);
                case "DbOperationSchema":
                    return new Schemas.DbOperationSchema(this, elem);
                case "TagGroup":
                    return new TagGroup(this, elem);
                case "PrototypeSchema":
                    return new PrototypeSchema(this, elem);
                case "XMLSchema":
                    return new XMLSchema(this, elem);
                case "JSONSchema":
                    return new JSONSchema(this, elem);
                default:
                    throw new ConfigException("Unknown schema type: " + type);
            }
        }

        /// <summary>
        /// "StoredProcSchemaEntry" and "MSSQLStoredProcSchemaEntry" both build an
        /// MSSQLStoredProcSchemaEntry, so either stored name loads; BinarySchemaEntry is the only
        /// entry here built without the factory.
        /// </summary>
        public virtual SchemaEntry CreateSchemaEntry(XmlElement elem) {
            string type = elem.GetAttribute("Type");
            switch (type) {
                case "AsciiSchemaEntry":
                    return new AsciiSchemaEntry(this, elem);
                case "BinarySchemaEntry":
                    return new BinarySchemaEntry(elem);
                case "DBSchemaEntry":
                    return new DBSchemaEntry(this, elem);
                case "PrototypeSchemaEntry":
                    return new PrototypeSchemaEntry(this, elem);
                case "StoredProcSchemaEntry":
                case "MSSQLStoredProcSchemaEntry":
                    return new MSSQLStoredProcSchemaEntry(this, elem);
                case "MySqlStoredProcSchemaEntry":
                    return new Schemas.MySqlStoredProcSchemaEntry(this, elem);
                case "PostgreSqlStoredProcSchemaEntry":
                    return new PostgreSqlStoredProcSchemaEntry(this, elem);
                case "OracleStoredProcSchemaEntry":
                    return new OracleStoredProcSchemaEntry(this, elem);
                case "XMLSchemaEntry":
                    return new XMLSchemaEntry(this, elem);
                case "JSONSchemaEntry":
                    return new JSONSchemaEntry(this, elem);
                case "RecordSetEntry":
                    return new RecordSetEntry(this, elem);
                default:
                    throw new ConfigException("Unknown schema entry type: " + type);
            }
        }

        /// <summary>
        /// Dispatches on "SchemaType" rather than "Type"; an unknown or missing value throws
        /// ConfigException with the same message text as CreateSchema.
        /// </summary>
        public virtual UISchemas.UISchema CreateUISchema(XmlElement elem) {
            string type = elem.GetAttribute("SchemaType");
            switch (type) {
                case "UIAsciiSchema":
                    return new UISchemas.UIAsciiSchema(this, elem);
                case "UIAutomationSchema":
                    return new UISchemas.UIAutomationSchema(this, elem);
                case "UIBinarySchema":
                    return new UISchemas.UIBinarySchema(this, elem);
                case "UIColumnSchema":
                    return new UISchemas.UIColumnSchema(this, elem);
                case "UIDevSchema":
                    return new UISchemas.UIDevSchema(this, elem);
                case "UIDrvSchema":
                    return new UISchemas.UIDrvSchema(this, elem);
                case "UIDBSchema":
                    return new UISchemas.UIDBSchema(this, elem);
                case "UIMySqlPrototype":
                    return new UISchemas.UIMySqlPrototype(this, elem);
                case "UIOraclePrototype":
                    return new UISchemas.UIOraclePrototype(this, elem);
                case "UIPrototypeSchemaEntry":
                    return new UISchemas.UIPrototypeSchemaEntry(this, elem);
                case "UIPrototypeGroup":
                    return new UISchemas.UIPrototypeGroup(this, elem);
                case "UIPrototypeSchema":
                    return new UISchemas.UIPrototypeSchema(this, elem);
                case "UIRootAsciiSchema":
                    return new UISchemas.UIRootAsciiSchema(this, elem);
                case "UIRootBinarySchema":
                    return new UISchemas.UIRootBinarySchema(this, elem);
                case "UIRootXMLSchema":
                    return new UISchemas.UIRootXMLSchema(this, elem);
                case "UIRootJSONSchema":
                    return new UISchemas.UIRootJSONSchema(this, elem);
                case "UITableSchema":
                    return new UISchemas.UITableSchema(this, elem);
                case "UITagSchema":
                    return new UISchemas.UITagSchema(this, elem);
                case "UIXMLSchema":
                    return new UISchemas.UIXMLSchema(this, elem);
                case "UIJSONSchema":
                    return new UISchemas.UIJSONSchema(this, elem);
                default:
                    throw new ConfigException("Unknown schema type: " + type);
            }
        }

        /// <summary>
        /// There is no error case: any unmatched or missing type, including an empty string, builds
        /// a PLCTrigger.
        /// </summary>
        public virtual Trigger CreateTrigger(Adapters.Adapter adapter, XmlElement elem) {
            string type = elem.GetAttribute("Type");
            switch (type) {
                case "FtpTrigger":
                    return new Adapters.FtpTrigger(adapter, elem, this);
                case "MqttTrigger":
                    return new MqttTrigger(adapter, elem, this);
                case "TCPTrigger":
                    return new TCPTrigger(adapter, elem, this);
                case "SmtpTrigger":
                    return new SmtpTrigger(adapter, elem, this);
                case "JMSTrigger":
                    return new JMSTrigger(adapter, elem, this);
                case "JMSOWLTrigger":
                    return new JMSOWLTrigger(adapter, elem, this);
                case "JMSAMQTrigger":
                    return new JMSAMQTrigger(adapter, elem, this);
                case "JMSXMSTrigger":
                    return new JMSXMSTrigger(adapter, elem, this);
                case "MsMqTrigger":
                    return new Adapters.MsMqTrigger(adapter, elem, this);
                case "WMQTrigger":
                    return new WMQTrigger(adapter, elem, this);
                case "WSTrigger":
                    return new Adapters.WSTrigger(adapter, elem, this);
                case "RESTWSTrigger":
                    return new Adapters.RESTWSTrigger(adapter, elem, this);
                default:
                    return new PLCTrigger(adapter, elem, this);
            }
        }

        public virtual MessagePath CreateMessagePath(Project project, XmlElement elem) {
            return new MessagePath(project, elem, this);
        }

        /// <summary>
        /// "Map", an unknown value and a missing attribute all give a plain Map; only "CompoundMap"
        /// selects the other class.
        /// </summary>
        public virtual Map CreateMap(Project project, XmlElement elem) {
            string type = elem.GetAttribute("Type");

            switch (type) {
                case "CompoundMap":
                    return new CompoundMap(this, project, elem);
                case "Map":
                default:
                    return new Map(this, project, elem);
            }
        }

        public virtual Project CreateProject(XmlElement elem) {
            return new Project(elem, this);
        }

        /// <summary>
        /// Only "BinaryDataType" is special-cased; everything else is a plain DataType.
        /// </summary>
        public virtual DataType CreateDataType(XmlElement elem) {
            if (elem.GetAttribute("Type") == "BinaryDataType") {
                return new BinaryDataType(elem);
            }
            else {
                return new DataType(elem);
            }
        }
    }
    /// <summary>
    /// Holds how control and status are exchanged and, for the TAG method, the scan period and the
    /// two tag paths, saved as attributes of a "ControlStatus" element.
    /// </summary>
    public class ControlStatus : ConfigObject, IXMLExportable {

        /// <summary>
        /// Enum.Parse in the XML constructor matches these names exactly as written, so "_Method"
        /// must hold one of them, such as "TAG", in this case.
        /// </summary>
        public enum ControlMethod { DEFAULT, CLXBP, CLXEIP, TAG, NONE };

        /// <summary>
        /// This setter raises PropertyChanged on every assignment, even with an unchanged value,
        /// while ScanPeriod, ControlTagPath and StatusTagPath raise nothing.
        /// </summary>
        ControlMethod method;
        public ControlMethod Method
        {
            get { return method; }
            set { method = value;
                OnPropertyChanged(nameof(Method));
            }
        }

        /// <summary>
        /// The setter does not clamp, so values below 500 are only corrected when loading from XML.
        /// </summary>
        int scanPeriod;
        public int ScanPeriod {
            get { return scanPeriod; }
            set { scanPeriod = value; }
        }

        string controlTagPath;
        public string ControlTagPath
        {
            get { return controlTagPath; }
            set { controlTagPath = value; }
        }

        string statusTagPath;
        public string StatusTagPath
        {
            get { return statusTagPath; }
            set { statusTagPath = value; }
        }

        /// <summary>
        /// Method keeps its default, DEFAULT, the first enum member; the tag paths stay null.
        /// </summary>
        public ControlStatus() {
            scanPeriod = 500;
        }

        /// <summary>
        /// Chains to the base parameterless constructor, so Name, "_Valid" and "ReasonInvalid" are
        /// not read here; Enum.Parse throws ArgumentException if "_Method" is missing or names no
        /// member, and for non-TAG methods ScanPeriod stays 0.
        /// </summary>
        public ControlStatus(XmlElement elem) {
            Method = (ControlMethod) Enum.Parse(typeof(ControlMethod), elem.GetAttribute("_Method"));
            if (Method == ControlMethod.TAG) {
                // Parsed with the invariant culture to match Export; a missing or non-numeric
                // "_ScanPeriod" throws FormatException before the clamp is reached.
                ScanPeriod = int.Parse(elem.GetAttribute("_ScanPeriod"), System.Globalization.CultureInfo.InvariantCulture);
                // Enforces a 500 minimum: a stored "200" loads as 500, while "750" stays 750.
                if (ScanPeriod < 500) {
                    ScanPeriod = 500;
                }
                ControlTagPath = elem.GetAttribute("_ControlTag");
                StatusTagPath = elem.GetAttribute("_StatusTag");
            }
        }

        /// <summary>
        /// Mirrors the XML constructor: the tag attributes are written only for TAG, and no base
        /// attributes such as Name are written.
        /// </summary>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement elem = doc.CreateElement("ControlStatus");

            elem.SetAttribute("_Method", Method.ToString());

            if (Method == ControlMethod.TAG) {
                elem.SetAttribute("_ScanPeriod", ScanPeriod.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("_ControlTag", ControlTagPath);
                elem.SetAttribute("_StatusTag", StatusTagPath);
            }            

            return elem;
        }

        /// <summary>
        /// Same shallow copy as the base class; the copy shares the tag path strings, which are
        /// immutable.
        /// </summary>
        public override object Clone() {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Resolves each configured tag path through config.CreateDeviceTagInst, passing in the
        /// dictionaries of new tags and structs, and throws ValidationException at the first tag
        /// whose shape, base type or writeability does not fit. It runs whenever a path is set,
        /// whatever Method is; the bCreated results are ignored.
        /// </summary>
        public virtual void GenerateTagInsts(UIConfig config, System.Collections.Generic.Dictionary<string, TagInst> newTags, System.Collections.Generic.Dictionary<string, StructDef> newStructs, bool bForceWritable)
        {
            // An empty or null path skips both resolution and validation for that tag.
            if (!string.IsNullOrEmpty(controlTagPath))
            {
                bool bCreated;
                TagInst ctrlTag = config.CreateDeviceTagInst(newStructs, newTags, controlTagPath, false, false, out bCreated);
                // The null test must come first so Length and the first dimension are not read
                // from a null array; for example {3} passes, {2,2} fails on Length and {4} fails
                // on size.
                if (ctrlTag.Type.ArrayDims == null || ctrlTag.Type.ArrayDims.Length != 1 || (ctrlTag.Type.ArrayDims[0] != 2 && ctrlTag.Type.ArrayDims[0] != 3))
                {
                    throw new ValidationException("The control tag must be an array with 2 or 3 elements.");
                }
                // Only INT32 and INT16 bases pass; any other base type fails even when the array
                // shape is right.
                if (ctrlTag.Type.BaseType != Config.BaseType.INT32 && ctrlTag.Type.BaseType != Config.BaseType.INT16)
                {
                    throw new ValidationException("The control tag array must be of type INT32 or INT16.");
                }
            }
            if (!string.IsNullOrEmpty(statusTagPath))
            {
                bool bCreated;
                TagInst statusTag = config.CreateDeviceTagInst(newStructs, newTags, statusTagPath, false, false, out bCreated);
                // The status tag must be exactly one dimension of 4 elements, so {3} or {4,1} is
                // rejected.
                if (statusTag.Type.ArrayDims == null || statusTag.Type.ArrayDims.Length != 1 || statusTag.Type.ArrayDims[0] != 4)
                {
                    throw new ValidationException("The status tag must be an array with 4 elements.");
                }
                if (statusTag.Type.BaseType != Config.BaseType.INT32 && statusTag.Type.BaseType != Config.BaseType.INT16)
                {
                    throw new ValidationException("The status tag array must be of type INT32 or INT16.");
                }
                // With bForceWritable the resolved tag is marked writeable; otherwise it must
                // already be writeable. The control tag has no such requirement.
                if (bForceWritable)
                {
                    statusTag.Writeable = true;
                }
                else if (!statusTag.Writeable)
                {
                    throw new ValidationException("The status tag specified has not been configured as a writeable tag.\nTo make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".");
                }
            }
        }
    }
}
