/*
 * Turns saved XML elements, type strings or a parent adapter into edit-model objects: driver
 * instances, adapters, endpoints, triggers and projects. Each Create method reads one
 * discriminator (the "_DrvLib" or "Type" attribute, a caller-supplied type name, or the parent
 * adapter's Type()) and switches on it to pick a concrete class. Constructors that take a factory
 * receive this instance. Endpoints, triggers and projects get a freshly built status object in
 * ExtendedData before they are returned. Unknown names throw for adapters and endpoints, but fall
 * back to a default class for driver instances and for triggers read from XML.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// An UI Factory to be used within SELLELINConfigTool.
    /// Use an instance of this factory to create ConfigObjects in a project.
    /// </summary>
    public class UIConfigObjectFactory:ConfigObjectFactory
    {
        /// <summary>
        /// Picks the driver class from the element's "_DrvLib" attribute and hands the element and
        /// this factory to its constructor. It never throws for an unrecognised library name: such
        /// an element still loads, as a plain DrvInst.
        /// </summary>
        public override DrvInst CreateDrvInst(XmlElement elem)
        {
            // XmlElement.GetAttribute returns an empty string rather than null when the attribute
            // is absent, so a missing "_DrvLib" matches no named case and reaches the default
            // branch.
            string sDrvLib = elem.GetAttribute("_DrvLib");

            // A switch on a string compares ordinally and case-sensitively, so "mbm" does not
            // match "MBM" and yields a generic DrvInst instead of a ModbusTcpDrv.
            switch (sDrvLib)
            {
                case "CLXBP":
                    // The rack library is the only case built from the HWModel namespace, which is
                    // why it is written fully qualified; it still receives the same element and
                    // factory as the other drivers.
                    return new SELLELIN.valreNo.EditModel.HWModel.PLCRack(elem, this);
                case "CLXEIP":
                    return new EthernetIPDrv(elem, this);
                case "MBM":
                    return new ModbusTcpDrv(elem, this);
                case "SIEMENS7":
                    return new SiemensS7Drv(elem, this);
                case "S7HAWK":
                    return new SiemensS7EnhDrv(elem, this);
                case "GETCP":
                    return new GETcpDrv(elem, this);
                // "PTCP" has no class of its own. It shares the default branch with every unlisted
                // or missing value, so all of them produce the base DrvInst.
                case "PTCP":
                default:
                    return new DrvInst(elem, this);
            }
        }
        /// <summary>
        /// Builds an adapter from a saved element by its "Type" attribute, passing the owning
        /// project, this factory and the element. Six database-style types (MsSql, MySql,
        /// PostgreSql, Oracle, DB2, Access) are built as the UI-prefixed subclasses. "PLCAdapter"
        /// is built as an AutomationAdapter. The remaining listed types use their named classes
        /// directly.
        /// </summary>
        public override Adapter CreateAdapter(Project project, XmlElement elem)
        {
            // A missing attribute yields an empty string, which matches no case and ends in the
            // exception below.
            string sType = elem.GetAttribute("Type");

            // Matching is exact and case-sensitive; for example "mssqladapter" is not recognised
            // and throws.
            switch (sType)
            {
                case "PLCAdapter":
                    return new AutomationAdapter(project, this, elem);
                case "MsSqlAdapter":
                    return new UIMsSqlAdapter(project, this, elem);
                case "MySqlAdapter":
                    return new UIMySqlAdapter(project, this, elem);
                case "PostgreSqlAdapter":
                    return new UIPostgreSqlAdapter(project, this, elem);
                case "OracleAdapter":
                    return new UIOracleAdapter(project, this, elem);
                case "DB2Adapter":
                    return new UIDB2Adapter(project, this, elem);
                case "iDB2Adapter":
                    return new iDB2Adapter(project, this, elem);
                case "zDB2Adapter":
                    return new zDB2Adapter(project, this, elem);
                case "MqttAdapter":
                    return new MqttAdapter(project, this, elem);
                case "TCPAdapter":
                    return new TCPAdapter(project, this, elem);
                case "SmtpAdapter":
                    return new SmtpAdapter(project, this, elem);
                case "FtpAdapter":
                    return new FtpAdapter(project, this, elem);
                case "CouchDBAdapter":
                    return new CouchDBAdapter(project, this, elem);
                case "MongoDBAdapter":
                    return new MongoDBAdapter(project, this, elem);
                case "AccessAdapter":
                    return new UIAccessAdapter(project, this, elem);
                case "JmsAdapter":
                    return new JmsAdapter(project, this, elem);
                case "JmsOWLAdapter":
                    return new JmsOWLAdapter(project, this, elem);
                case "JmsAMQAdapter":
                    return new JmsAMQAdapter(project, this, elem);
                case "JmsXMSAdapter":
                    return new JmsXMSAdapter(project, this, elem);
                case "MsMqAdapter":
                    return new MsMqAdapter(project, this, elem);
                case "WmqAdapter":
                    return new WmqAdapter(project, this, elem);
                case "WSAdapter":
                    return new WSAdapter(project, this, elem);
                case "WSClientAdapter":
                    return new WSClientAdapter(project, this, elem);
                case "RESTWSClientAdapter":
                    return new RESTWSClientAdapter(project, this, elem);
                case "RESTClientAdapter":
                    return new RESTClientAdapter(project, this, elem);
                case "RESTWSAdapter":
                    return new RESTWSAdapter(project, this, elem);
                // Unlike CreateDrvInst and the XML trigger overload, there is no fallback here. An
                // unrecognised type stops the load with a plain Exception whose message carries
                // the offending attribute value.
                default:
                    throw new Exception("Unknown adapter type: " + sType);
            }
        }
        /// <summary>
        /// Builds an endpoint from a saved element. The class comes from the element's own "Type"
        /// attribute, not from the parent adapter, so this method does not compare the two. The
        /// concrete constructors get the parent and the element but not the factory.
        /// </summary>
        public override Endpoint CreateEndpoint(Adapter parent, XmlElement elem)
        {
            // Read with GetAttribute, so an absent attribute becomes an empty string and falls to
            // the throwing default.
            string sType = elem.GetAttribute("Type");

            // Declared without a value; every case that does not throw assigns it, which satisfies
            // C# definite assignment before ExtendedData is set below.
            Endpoint ep;

            switch (sType)
            {
                case "MqttEndpoint":
                    ep = new MqttEndpoint(parent, elem);
                    break;
                case "MsSqlEndpoint":
                    ep = new MsSqlEndpoint(parent, elem);
                    break;
                case "MySqlEndpoint":
                    ep = new MySqlEndpoint(parent, elem);
                    break;
                case "PostgreSqlEndpoint":
                    ep = new PostgreSqlEndpoint(parent, elem);
                    break;
                case "OracleEndpoint":
                    ep = new OracleEndpoint(parent, elem);
                    break;
                case "DB2Endpoint":
                    ep = new DB2Endpoint(parent, elem);
                    break;
                case "iDB2Endpoint":
                    ep = new iDB2Endpoint(parent, elem);
                    break;
                case "zDB2Endpoint":
                    ep = new zDB2Endpoint(parent, elem);
                    break;
                case "PLCEndpoint":
                    ep = new PLCEndpoint(parent, elem);
                    break;
                case "SmtpEndpoint":
                    ep = new SmtpEndpoint(parent, elem);
                    break;
                case "TCPEndpoint":
                    ep = new TCPEndpoint(parent, elem);
                    break;
                case "FtpEndpoint":
                    ep = new FtpEndpoint(parent, elem);
                    break;
                case "CouchDBEndpoint":
                    ep = new CouchDBEndpoint(parent, elem);
                    break;
                case "MongoDBEndpoint":
                    ep = new MongoDBEndpoint(parent, elem);
                    break;
                case "AccessEndpoint":
                    ep = new AccessEndpoint(parent, elem);
                    break;
                case "JmsEndpoint":
                    ep = new JmsEndpoint(parent, elem);
                    break;
                case "JmsOWLEndpoint":
                    ep = new JmsOWLEndpoint(parent, elem);
                    break;
                case "JmsAMQEndpoint":
                    ep = new JmsAMQEndpoint(parent, elem);
                    break;
                case "JmsXMSEndpoint":
                    ep = new JmsXMSEndpoint(parent, elem);
                    break;
                case "MsMqEndpoint":
                    ep = new MsMqEndpoint(parent, elem);
                    break;
                case "WmqEndpoint":
                    ep = new WmqEndpoint(parent, elem);
                    break;
                case "WSClientEndpoint":
                    ep = new WSClientEndpoint(parent, elem);
                    break;
                case "RESTWSClientEndpoint":
                    ep = new RESTWSClientEndpoint(parent, elem);
                    break;
                case "RESTClientEndpoint":
                    ep = new RESTClientEndpoint(parent, elem);
                    break;
                default:
                    // Throwing here happens before ExtendedData is set, so no partly initialised
                    // endpoint is returned.
                    throw new Exception("Unknown endpoint type: " + sType);
            }

            // create Editmodel endpoint extended status datastructure
            ep.ExtendedData = new EndpointSFQStatus(new EndpointStatus(), new SFQStatus());

            // At this point ExtendedData holds a new EndpointSFQStatus that pairs a new
            // EndpointStatus with a new SFQStatus, so each endpoint owns its own status objects
            // instead of sharing one instance.
            return ep;
        }
        /// <summary>
        /// Creates a new, empty endpoint from a type name, with no XML, using the single-argument
        /// constructors. Its accepted names differ from the XML overload. It also accepts
        /// "SmtpNotificationEndpoint". It has no cases for the DB2, iDB2 and zDB2 endpoint names,
        /// so passing those names here throws.
        /// </summary>
        public Endpoint CreateEndpoint(Adapter parent, string type)
        {
            Endpoint ep;

            switch (type)
            {
                case "MqttEndpoint":
                    ep = new MqttEndpoint(parent);
                    break;
                case "MsSqlEndpoint":
                    ep = new MsSqlEndpoint(parent);
                    break;
                case "MySqlEndpoint":
                    ep = new MySqlEndpoint(parent);
                    break;
                case "PostgreSqlEndpoint":
                    ep = new PostgreSqlEndpoint(parent);
                    break;
                case "OracleEndpoint":
                    ep = new OracleEndpoint(parent);
                    break;
                case "PLCEndpoint":
                    ep = new PLCEndpoint(parent);
                    break;
                case "SmtpEndpoint":
                // Both names produce the same SmtpEndpoint(parent). The notification name is not
                // passed on to the endpoint, so the resulting objects cannot be told apart by how
                // they were requested.
                case "SmtpNotificationEndpoint":
                    ep = new SmtpEndpoint(parent);
                    break;
                case "TCPEndpoint":
                    ep = new TCPEndpoint(parent);
                    break;
                case "FtpEndpoint":
                    ep = new FtpEndpoint(parent);
                    break;
                case "CouchDBEndpoint":
                    ep = new CouchDBEndpoint(parent);
                    break;
                case "MongoDBEndpoint":
                    ep = new MongoDBEndpoint(parent);
                    break;
                case "AccessEndpoint":
                    ep = new AccessEndpoint(parent);
                    break;
                case "JmsEndpoint":
                    ep = new JmsEndpoint(parent);
                    break;
                case "JmsOWLEndpoint":
                    ep = new JmsOWLEndpoint(parent);
                    break;
                case "JmsAMQEndpoint":
                    ep = new JmsAMQEndpoint(parent);
                    break;
                case "JmsXMSEndpoint":
                    ep = new JmsXMSEndpoint(parent);
                    break;
                case "WmqEndpoint":
                    ep = new WmqEndpoint(parent);
                    break;
                case "MsMqEndpoint":
                    ep = new MsMqEndpoint(parent);
                    break;
                case "WSClientEndpoint":
                    ep = new WSClientEndpoint(parent);
                    break;
                case "RESTWSClientEndpoint":
                    ep = new RESTWSClientEndpoint(parent);
                    break;
                case "RESTClientEndpoint":
                    ep = new RESTClientEndpoint(parent);
                    break;
                default:
                    // The message echoes the requested type name, matching the wording of the XML
                    // overload.
                    throw new Exception("Unknown endpoint type: " + type);
            }

            // create Editmodel endpoint extended status datastructure
            ep.ExtendedData = new EndpointSFQStatus(new EndpointStatus(), new SFQStatus());

            // Attaches the same kind of fresh EndpointSFQStatus as the XML overload, so endpoints
            // made either way expose the same ExtendedData shape.
            return ep;
        }
        /// <summary>
        /// Chooses the endpoint class from the parent adapter instead of a name. For example, a
        /// parent whose Type() returns "JmsAMQAdapter" gets a JmsAMQEndpoint. Adapter type names
        /// with no case here, such as "WSAdapter" or "RESTWSAdapter", throw even though
        /// CreateAdapter accepts them.
        /// </summary>
        public Endpoint CreateEndpoint(Adapter parent)
        {
            Endpoint ep;
            // parent must be non-null, since Type() is called on it before any branch is chosen.
            string sType = parent.Type();

            switch (sType)
            {
                case "MqttAdapter":
                    ep = new MqttEndpoint(parent);
                    break;
                case "MsSqlAdapter":
                    ep = new MsSqlEndpoint(parent);
                    break;
                case "MySqlAdapter":
                    ep = new MySqlEndpoint(parent);
                    break;
                case "PostgreSqlAdapter":
                    ep = new PostgreSqlEndpoint(parent);
                    break;
                case "OracleAdapter":
                    ep = new OracleEndpoint(parent);
                    break;
                case "DB2Adapter":
                    ep = new DB2Endpoint(parent);
                    break;
                case "iDB2Adapter":
                    ep = new iDB2Endpoint(parent);
                    break;
                case "zDB2Adapter":
                    ep = new zDB2Endpoint(parent);
                    break;
                case "PLCAdapter":
                    ep = new PLCEndpoint(parent);
                    break;
                case "SmtpAdapter":
                    ep = new SmtpEndpoint(parent);
                    break;
                case "TCPAdapter":
                    ep = new TCPEndpoint(parent);
                    break;
                case "FtpAdapter":
                    ep = new FtpEndpoint(parent);
                    break;
                case "CouchDBAdapter":
                    ep = new CouchDBEndpoint(parent);
                    break;
                case "MongoDBAdapter":
                    ep = new MongoDBEndpoint(parent);
                    break;
                case "AccessAdapter":
                    ep = new AccessEndpoint(parent);
                    break;
                case "JmsAdapter":
                    ep = new JmsEndpoint(parent);
                    break;
                case "JmsOWLAdapter":
                    ep = new JmsOWLEndpoint(parent);
                    break;
                case "JmsAMQAdapter":
                    ep = new JmsAMQEndpoint(parent);
                    break;
                case "JmsXMSAdapter":
                    ep = new JmsXMSEndpoint(parent);
                    break;
                case "MsMqAdapter":
                    ep = new MsMqEndpoint(parent);
                    break;
                case "WmqAdapter":
                    ep = new WmqEndpoint(parent);
                    break;
                case "WSClientAdapter":
                    ep = new WSClientEndpoint(parent);
                    break;
                case "RESTWSClientAdapter":
                    ep = new RESTWSClientEndpoint(parent);
                    break;
                case "RESTClientAdapter":
                    ep = new RESTClientEndpoint(parent);
                    break;
                default:
                    // The message reports the adapter type, not an endpoint type, because the
                    // adapter's name is what failed to match.
                    throw new Exception("Unknown adapter type: " + sType);
            }

            // create Editmodel endpoint extended status datastructure
            ep.ExtendedData = new EndpointSFQStatus(new EndpointStatus(), new SFQStatus());

            // As in the other endpoint overloads, the status pair is built fresh for every call.
            return ep;
        }
        /// <summary>
        /// The typed Create...Adapter methods build an empty adapter for a project without XML.
        /// Each is declared to return the base adapter type. Here the actual object is the UI
        /// subclass, so callers holding a MsSqlAdapter reference still get the UI behaviour.
        /// </summary>
        public MsSqlAdapter CreateMsSqlAdapter(Project project)
        {
            return new UIMsSqlAdapter(project);
        }
        public MySqlAdapter CreateMySqlAdapter(Project project)
        {
            return new UIMySqlAdapter(project);
        }
        public PostgreSqlAdapter CreatePostgreSqlAdapter(Project project)
        {
            return new UIPostgreSqlAdapter(project);
        }
        public OracleAdapter CreateOracleAdapter(Project project)
        {
            return new UIOracleAdapter(project);
        }
        public MqttAdapter CreateMqttAdapter(Project project)
        {
            // Non-UI adapter kinds such as MQTT are returned as their own class, just as
            // CreateAdapter does for them.
            return new MqttAdapter(project);
        }
        public TCPAdapter CreateTCPAdapter(Project project)
        {
            return new TCPAdapter(project);
        }
        /// <summary>
        /// The notification-only flag is forwarded unchanged to the SmtpAdapter constructor; this
        /// factory does not act on it itself.
        /// </summary>
        public SmtpAdapter CreateSmtpAdapter(Project project, bool bNotificationOnly)
        {
            return new SmtpAdapter(project, bNotificationOnly);
        }
        public FtpAdapter CreateFtpAdapter(Project project)
        {
            return new FtpAdapter(project);
        }
        public CouchDBAdapter CreateCouchDBAdapter(Project project)
        {
            return new CouchDBAdapter(project);
        }
        public MongoDBAdapter CreateMongoDBAdapter(Project project)
        {
            return new MongoDBAdapter(project);
        }
        public AccessAdapter CreateAccessAdapter(Project project)
        {
            // Access is the last of the typed methods that substitutes a UI-prefixed subclass; the
            // methods after it return the named class as is.
            return new UIAccessAdapter(project);
        }
        public JmsAdapter CreateJmsAdapter(Project project)
        {
            return new JmsAdapter(project);
        }
        public JmsOWLAdapter CreateJmsOWLAdapter(Project project)
        {
            return new JmsOWLAdapter(project);
        }
        public JmsAMQAdapter CreateJmsAMQAdapter(Project project)
        {
            return new JmsAMQAdapter(project);
        }
        public JmsXMSAdapter CreateJmsXMSAdapter(Project project)
        {
            return new JmsXMSAdapter(project);
        }
        public MsMqAdapter CreateMsMqAdapter(Project project)
        {
            return new MsMqAdapter(project);
        }
        public WmqAdapter CreateWmqAdapter(Project project)
        {
            return new WmqAdapter(project);
        }
        public WSAdapter CreateWSAdapter(Project project)
        {
            return new WSAdapter(project);
        }
        public WSClientAdapter CreateWSClientAdapter(Project project)
        {
            return new WSClientAdapter(project);
        }
        public RESTWSClientAdapter CreateRESTWSClientAdapter(Project project)
        {
            return new RESTWSClientAdapter(project);
        }
        public RESTClientAdapter CreateRESTClientAdapter(Project project)
        {
            return new RESTClientAdapter(project);
        }
        public RESTWSAdapter CreateRESTWSAdapter(Project project)
        {
            return new RESTWSAdapter(project);
        }
        /// <summary>
        /// Builds a trigger from a saved element by its "Type" attribute, passing the owning
        /// adapter, the element and this factory. Endpoint creation throws on unknown names, but
        /// here there is no error path.
        /// </summary>
        public override Trigger CreateTrigger(Adapter adapter, XmlElement elem)
        {
            // An absent attribute gives an empty string, which falls through to the PLCTrigger
            // default below.
            string sType = elem.GetAttribute("Type");
            Trigger t;

            switch (sType)
            {
                case "MqttTrigger":
                    t = new MqttTrigger(adapter, elem, this);
                    break;
                case "TCPTrigger":
                    t = new TCPTrigger(adapter, elem, this);
                    break;
                case "SmtpTrigger":
                    t = new SmtpTrigger(adapter, elem, this);
                    break;
                case "FtpTrigger":
                    t = new FtpTrigger(adapter, elem, this);
                    break;
                case "JMSTrigger":
                    t = new JMSTrigger(adapter, elem, this);
                    break;
                case "JMSOWLTrigger":
                    t = new JMSOWLTrigger(adapter, elem, this);
                    break;
                case "JMSAMQTrigger":
                    t = new JMSAMQTrigger(adapter, elem, this);
                    break;
                case "JMSXMSTrigger":
                    t = new JMSXMSTrigger(adapter, elem, this);
                    break;
                case "MsMqTrigger":
                    t = new MsMqTrigger(adapter, elem, this);
                    break;
                case "WMQTrigger":
                    t = new WMQTrigger(adapter, elem, this);
                    break;
                case "WSTrigger":
                    t = new WSTrigger(adapter, elem, this);
                    break;
                case "RESTWSTrigger":
                    t = new RESTWSTrigger(adapter, elem, this);
                    break;
                // The default covers "PLCTrigger" itself, every unlisted or misspelled name and a
                // missing attribute. For example, "PlcTrigger" (different case) still loads as a
                // PLCTrigger.
                default:
                    t = new PLCTrigger(adapter, elem, this);
                    break;
            }

            // create Editmodel Trigger extended status datastructure
            t.ExtendedData = new TriggerStatus();

            // Each trigger gets its own new TriggerStatus in ExtendedData before it is handed
            // back.
            return t;
        }
        /// <summary>
        /// Creates a new, empty trigger from a type name using the single-argument constructors.
        /// Here "PLCTrigger" is an explicit case and anything unlisted throws. For example,
        /// "FooTrigger" raises an exception here, while the XML overload would turn it into a
        /// PLCTrigger.
        /// </summary>
        public Trigger CreateTrigger(Adapter adapter, string type)
        {
            Trigger t;

            switch (type)
            {
                case "MqttTrigger":
                    t = new MqttTrigger(adapter);
                    break;
                case "PLCTrigger":
                    t = new PLCTrigger(adapter);
                    break;
                case "TCPTrigger":
                    t = new TCPTrigger(adapter);
                    break;
                case "SmtpTrigger":
                    t = new SmtpTrigger(adapter);
                    break;
                case "FtpTrigger":
                    t = new FtpTrigger(adapter);
                    break;
                case "JMSTrigger":
                    t = new JMSTrigger(adapter);
                    break;
                case "JMSOWLTrigger":
                    t = new JMSOWLTrigger(adapter);
                    break;
                case "JMSAMQTrigger":
                    t = new JMSAMQTrigger(adapter);
                    break;
                case "JMSXMSTrigger":
                    t = new JMSXMSTrigger(adapter);
                    break;
                case "MsMqTrigger":
                    t = new MsMqTrigger(adapter);
                    break;
                case "WMQTrigger":
                    t = new WMQTrigger(adapter);
                    break;
                case "WSTrigger":
                    t = new WSTrigger(adapter);
                    break;
                case "RESTWSTrigger":
                    t = new RESTWSTrigger(adapter);
                    break;
                default:
                    throw new Exception("Unknown trigger type: " + type);
            }

            // create Editmodel Trigger extended status datastructure
            t.ExtendedData = new TriggerStatus();

            // Status is attached after the switch, so every successfully built trigger leaves with
            // a TriggerStatus, whichever branch made it.
            return t;
        }
        /// <summary>
        /// The object initializer runs after the Project constructor returns. Any work the
        /// constructor does with the element and this factory therefore happens before
        /// ProjectStatus is attached to ExtendedData.
        /// </summary>
        public override Project CreateProject(XmlElement elem)
        {
            return new Project(elem, this) { ExtendedData = new ProjectStatus() };
        }

        /// <summary>
        /// Declared virtual rather than override, so a subclass of this factory can replace how
        /// blank projects are made. As written, it yields a Project from the parameterless
        /// constructor with a fresh ProjectStatus.
        /// </summary>
        public virtual Project CreateProject()
        {
            return new Project() { ExtendedData = new ProjectStatus() };
        }

    }
}
