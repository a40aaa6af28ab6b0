using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Xml;

using log4net;
using log4net.Repository.Hierarchy;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// This object holds the entire collection of projects and a set of global resources that
    /// are not associated with any single project (drivers, devices, tags).
    /// </summary>
    /// 
    public class Config : IXMLExportable, IVisitable
    {
        public static readonly string LOG_DIRECTORY = Util.MakePath("logs");

        protected static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Only this list contains CLXBP. It applies to the in-rack product codes during import.
        /// </summary>
        public static readonly string[] DRIVERS = { "CLXBP", "CLXEIP", "MBM", "SIEMENS7", "S7HAWK", "GETCP" };
        public static readonly string[] TMGR69_DRIVERS = { "CLXEIP", "MBM", "SIEMENS7", "S7HAWK", "GETCP" };
        public static readonly string[] IPC_DRIVERS = { "CLXEIP", "MBM", "SIEMENS7", "S7HAWK", "GETCP" };

        public static readonly String EXT_PFX_CERT = ".pfx"; //Command to signal import/export is SSL AndOther Certificates
        public static readonly String EXT_CER_CERT = ".cer"; //Command to signal import/export is SecuredMessage certificates
        public static readonly String EXT_CRT_CERT = ".crt"; //Command to signal import/export is SecuredMessage certificates

        public enum ObjectType : int { Tag, Schema, Map, StructDef, Adapter, TagGroup, MessagePath };

        private string configId;
        private int configVersion;
        private string name;
        private string scannerVersion;

        private ObsConfigObjCollection<Project> projects = new ObsConfigObjCollection<Project>();
        private ObsConfigObjCollection<DrvInst> drvInsts = new ObsConfigObjCollection<DrvInst>();
        private Dictionary<string, DevInst> globalDevs = new Dictionary<string, DevInst>();
        private Dictionary<string, TagInst> globalTags = new Dictionary<string, TagInst>();
        private ObsConfigObjCollection<Cert> userCerts = new ObsConfigObjCollection<Cert>();
        private ObsConfigObjCollection<Cert> storeCerts = new ObsConfigObjCollection<Cert>();
        /// <summary>
        /// Halted starts at 1, so a default zero value is not a valid Mode.
        /// </summary>
        public enum Mode { Halted = 1, Suspended, Running };
        /// <summary>
        /// The mode to start up in (Halted, Running)
        /// </summary>
        public Mode StartupState = Mode.Halted;

        /// <summary>
        /// The mode the database is currently in. This does not get saved.
        /// </summary>
        public Mode State = Mode.Halted;
        public GeneralInfo GeneralInfo;
        public ControlStatus ControlStatus;
        public WebServiceSettings WebServiceSettings;
        public RESTWebServiceSettings RESTWebServiceSettings;

        private IConfigObjectFactory configObjectFactory;

        private EditCommands.LockManager lockManager;
        private UndoController undoController;

        private LogSettings systemLogSettings;
        private LogSettings auditLogSettings;

        private ObsConfigObjCollection<SmtpProfile> smtpProfiles = new ObsConfigObjCollection<SmtpProfile>();
        private ObsConfigObjCollection<FtpProfile> ftpProfiles = new ObsConfigObjCollection<FtpProfile>();

        public TimeSyncSettings TimeSyncSettings;

        public string CurrentTimezone;
        public bool DST;

        Dictionary<string, UserFunctoid> userFunctoids = new Dictionary<string, UserFunctoid>();
        List<string> listOfNestedUserFunctoids = new List<string>();

        static Dictionary<string, BaseType> stringToBaseType;
        static Dictionary<BaseType, DataType> baseTypeToDataType;

        /// <summary>
        /// ID of this config. It will be stored in the persistent storage with the configuration,
        /// so that commands pulled out of the edit transaction log only apply to the database
        /// snapshot matching where they come from. Note! This should be a permanent value more or less--the reason this
        /// is settable is that when configs are imported, we need to keep the configId and change the version--for a new config.
        /// </summary>
        public string ConfigId
        {
            get => configId; set => configId = value;
        }
        /// <summary>
        /// This version number is incremented on every change which does not generate a new config. It is stored
        /// in the database with the config, so that commands from the transaction log can specify the version to
        /// apply them to.
        /// </summary>
        public int ConfigVersion
        {
            get => configVersion; set => configVersion = value;
        }

        /// <summary>
        /// The configuration name
        /// </summary>
        public string Name
        {
            get => name; set => name = value;
        }

        public string ScannerVersion
        {
            get { return scannerVersion; }
            set { scannerVersion = value; }
        }

        /// <summary>
        /// List of Projects comprising this database. Each project is typically associated with a single external
        /// program or service and contains adapters, maps, and tags specific to that external program or service.
        /// 
        /// </summary>
        public ObsConfigObjCollection<Project> Projects
        {
            get => projects;
        }

        /// <summary>
        /// List of instantiated drivers
        /// </summary>
        public ObsConfigObjCollection<DrvInst> DrvInsts
        {
            get => drvInsts;
        }

        /// <summary>
        /// A dictionary of devices which are global to all projects
        /// </summary>
        public Dictionary<string, DevInst> GlobalDevs
        {
            get => globalDevs;
        }

        /// <summary>
        /// A dictionary of tags which are global to all projects
        /// </summary>
        public Dictionary<string, TagInst> GlobalTags
        {
            get => globalTags;
        }

        private ObsConfigObjCollection<Cert> UserCerts
        {
            get => userCerts;
        }
        private ObsConfigObjCollection<Cert> StoreCerts
        {
            get => storeCerts;
        }

        /// <summary>
        /// The driver, adapter, and message path specific config object factory
        /// </summary>
        public IConfigObjectFactory ConfigObjectFactory
        {
            get => configObjectFactory;
        }

        /// <summary>
        /// Config scope manager for pessimistic locking
        /// </summary>
        public EditCommands.LockManager LockManager
        {
            get => lockManager;
        }

        /// <summary>
        /// SystemLog related settings
        /// </summary>
        public LogSettings SystemLogSettings
        {
            get => systemLogSettings; set => systemLogSettings = value;
        }

        /// <summary>
        /// AuditLog relate settings
        /// </summary>
        public LogSettings AuditLogSettings
        {
            get => auditLogSettings; set => auditLogSettings = value;
        }

        /// <summary>
        /// A collection of SMTP Profiles
        /// </summary>
        public ObsConfigObjCollection<SmtpProfile> SMTPProfiles
        {
            get => smtpProfiles;
        }

        /// <summary>
        /// A collection of FTP Profiles
        /// </summary>
        public ObsConfigObjCollection<FtpProfile> FTPProfiles
        {
            get => ftpProfiles;
        }

        public Dictionary<string, UserFunctoid> UserFunctoids
        {
            get => userFunctoids;
        }

        public List<string> ListOfNestedUserFunctoids
        {
            get {  return listOfNestedUserFunctoids; }
        }

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="configObjectFactory">The config object factory that will handle creation of configuration objects.</param>
        public Config(IConfigObjectFactory configObjectFactory)
            : base()
        {
            lockManager = new EditCommands.LockManager();
            undoController = new UndoController();

            this.configObjectFactory = configObjectFactory ;
            // Create a new unique config ID, which will be stored in the database as a permanent part of the config.
            configId = Guid.NewGuid().ToString("N");

            TimeSyncSettings = new TimeSyncSettings();
        }

        /// <summary>
        ///     Constructor that creates a config from an XML element
        /// </summary>
        /// <param name="elem"> XmlElement object as the root </param>
        /// <param name="configObjectFactory">The config object factory that will handle creation of configuration objects.</param>
        public Config(XmlElement elem, IConfigObjectFactory configObjectFactory) :
            this(configObjectFactory)
        {
            Import(configObjectFactory, elem);
        }

        public static BaseType StringToBaseType(string type)
        {
            BaseType retType;
            // The lookup is case-insensitive through ToUpper, so "int32" maps to INT32. An unknown
            // name throws ConfigException, and a null name throws before the lookup.
            if (!stringToBaseType.TryGetValue(type.ToUpper(), out retType))
                throw new ConfigException("Unrecognized type: "+type);

            return retType;
        }

        public static DataType BaseTypeToDataType(BaseType type)
        {
            // Only the numeric, CHAR, STRING, DECIMAL and BIT base types have an entry. Any other
            // type throws KeyNotFoundException.
            return baseTypeToDataType[type];
        }

        public static string BaseTypeToString(BaseType type)
        {
            // The names are spelled out instead of using the enum names, so reordering BaseType
            // does not change the strings. An unlisted value throws.
            switch (type)
            {
                case BaseType.STRUCT: return "STRUCT";
                case BaseType.BOOL: return "BOOL";
                case BaseType.INT8: return "INT8";
                case BaseType.INT16: return "INT16";
                case BaseType.INT32: return "INT32";
                case BaseType.INT64: return "INT64";
                case BaseType.UINT8: return "UINT8";
                case BaseType.UINT16: return "UINT16";
                case BaseType.UINT32: return "UINT32";
                case BaseType.UINT64: return "UINT64";
                case BaseType.FLOAT32: return "FLOAT32";
                case BaseType.FLOAT64: return "FLOAT64";
                case BaseType.CHAR: return "CHAR";
                case BaseType.WCHAR: return "WCHAR";
                case BaseType.STRING: return "STRING";
                case BaseType.WSTRING: return "WSTRING";
                case BaseType.ANY_NUM: return "ANY_NUM";
                case BaseType.INCOMPATIBLE_TYPE: return "INCOMPATIBLE_TYPE";
                case BaseType.XML: return "XML";
                case BaseType.DATETIME: return "DATETIME";
                case BaseType.BLOB: return "BLOB";
                case BaseType.XMLFRAGMENT: return "XMLFRAGMENT";
                case BaseType.JSON: return "JSON";
                case BaseType.DECIMAL: return "DECIMAL";
                case BaseType.REFCURSOR: return "REFCURSOR";
                case BaseType.BIT: return "BIT";
                default:
                    throw new Exception("Unknown type");
            }
        }

        /// <summary>
        /// This runs before first use of the type, so both lookup tables are filled before any
        /// conversion.
        /// </summary>
        static Config()
        {
             stringToBaseType = new Dictionary<String, BaseType>();
            stringToBaseType["STRUCT"] = BaseType.STRUCT;
            stringToBaseType["BOOL"] = BaseType.BOOL;
            stringToBaseType["INT8"] = BaseType.INT8;
            stringToBaseType["INT16"] = BaseType.INT16;
            stringToBaseType["INT32"] = BaseType.INT32;
            stringToBaseType["INT64"] = BaseType.INT64;
            stringToBaseType["UINT8"] = BaseType.UINT8 ;
            stringToBaseType["UINT16"] = BaseType.UINT16;
            stringToBaseType["UINT32"] = BaseType.UINT32;
            stringToBaseType["UINT64"] = BaseType.UINT64;
            stringToBaseType["FLOAT32"] = BaseType.FLOAT32;
            stringToBaseType["FLOAT64"] = BaseType.FLOAT64;
            stringToBaseType["CHAR"] = BaseType.CHAR;
            stringToBaseType["WCHAR"] = BaseType.WCHAR;
            stringToBaseType["STRING"] = BaseType.STRING;
            stringToBaseType["WSTRING"] = BaseType.WSTRING;
            stringToBaseType["ANY_NUM"] = BaseType.ANY_NUM;
            stringToBaseType["INCOMPATIBLE_TYPE"] = BaseType.INCOMPATIBLE_TYPE;
            stringToBaseType["XML"] = BaseType.XML;
            stringToBaseType["DATETIME"] = BaseType.DATETIME;
            stringToBaseType["BLOB"] = BaseType.BLOB;
            stringToBaseType["XMLFRAGMENT"] = BaseType.XMLFRAGMENT;
            stringToBaseType["JSON"] = BaseType.JSON;
            stringToBaseType["DECIMAL"] = BaseType.DECIMAL;
            stringToBaseType["REFCURSOR"] = BaseType.REFCURSOR;
            stringToBaseType["BIT"] = BaseType.BIT; 

            baseTypeToDataType = new Dictionary<BaseType, DataType>();
            baseTypeToDataType[BaseType.CHAR] = DataType.CHAR;
            baseTypeToDataType[BaseType.INT8] = DataType.INT8;
            baseTypeToDataType[BaseType.INT16] = DataType.INT16;
            baseTypeToDataType[BaseType.INT32] = DataType.INT32;
            baseTypeToDataType[BaseType.INT64] = DataType.INT64;
            baseTypeToDataType[BaseType.UINT8] = DataType.UINT8;
            baseTypeToDataType[BaseType.UINT16] = DataType.UINT16;
            baseTypeToDataType[BaseType.UINT32] = DataType.UINT32;
            baseTypeToDataType[BaseType.UINT64] = DataType.UINT64;
            baseTypeToDataType[BaseType.FLOAT32] = DataType.FLOAT32;
            baseTypeToDataType[BaseType.FLOAT64] = DataType.FLOAT64;
            baseTypeToDataType[BaseType.STRING] = DataType.STRING;
            baseTypeToDataType[BaseType.DECIMAL] = DataType.DECIMAL;
            baseTypeToDataType[BaseType.BIT] = DataType.BIT;

        }

        /// <summary>
        /// The global device and tag dictionaries are emptied first and filled from scratch.
        /// Drivers are resolved before projects, and both come before the log settings.
        /// </summary>
        public virtual void ResolveReferences()
        {
            // Clear the global device and tag caches
            globalDevs.Clear();
            globalTags.Clear();

            foreach (DrvInst drvInst in drvInsts)
            {
                drvInst.ResolveReferences(this);
            }

            foreach (Project project in projects)
            {
                project.ResolveReferences(this);
            }

            if (systemLogSettings != null)
                systemLogSettings.ResolveReferences(this);

            if (auditLogSettings != null)
                auditLogSettings.ResolveReferences(this);
        }

        public virtual void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            string str;

            // Get Startup State
            str = elem.GetAttribute("StartupState");
            // This code handles the conversion of the old "Stopped" state to "Halted" upon import
            if (str == "Stopped")
                StartupState = Mode.Halted;
            else
                StartupState = (Mode)Enum.Parse(typeof(Mode), str);

            // get name
            name = elem.GetAttribute("_CfgName");

            // get _ScnrVer
            scannerVersion = elem.GetAttribute("_ScnrVer");

            // get _ConfigVersion
            configVersion = int.Parse(elem.GetAttribute("_ConfigVersion"),
                System.Globalization.NumberFormatInfo.InvariantInfo);

          
            // get _ConfigId
            configId = elem.GetAttribute("_ConfigId");
            // A missing or empty ID gets a new random GUID. A file without an ID therefore looks
            // like a different config on every load.
            if (String.IsNullOrEmpty(configId))
                // If the ID attrib is not there or is empty, we create a new ID for this file.
                configId = Guid.NewGuid().ToString("N");

            // These XPath expressions start with '/', so they are evaluated from the owning
            // document's root, not from elem. The document root must be named TSConfig for them to
            // match.
            XmlElement genInfoElem = (XmlElement)elem.SelectSingleNode("/TSConfig/GeneralInfo");
            if (genInfoElem != null)
                GeneralInfo = new GeneralInfo(genInfoElem);

            XmlElement controlStatusElem = (XmlElement)elem.SelectSingleNode("/TSConfig/ControlStatus");
            if (controlStatusElem == null)
            {
                ControlStatus = new ControlStatus();
                // If the ControlStatus element is absent, a new ControlStatus is created with the
                // CLXBP method.
                ControlStatus.Method = SELLELIN.valreNo.EditModel.ControlStatus.ControlMethod.CLXBP;
            }
            else
            {
                ControlStatus = new ControlStatus(controlStatusElem);
            }

            XmlElement webServiceElem = (XmlElement)elem.SelectSingleNode("/TSConfig/WebService");
            if (webServiceElem == null)
            {
                // If the WebService element is absent, the settings are built with 9500.
                WebServiceSettings = new WebServiceSettings(9500);			
            }
            else
            {
                WebServiceSettings = new WebServiceSettings(webServiceElem);	
            }

            XmlElement RESTWebServiceElem = (XmlElement)elem.SelectSingleNode("/TSConfig/RESTWebService");
            if (RESTWebServiceElem == null)
            {
                // If the RESTWebService element is absent, the settings are built with 9600.
                RESTWebServiceSettings = new RESTWebServiceSettings(9600);
            }
            else
            {
                RESTWebServiceSettings = new RESTWebServiceSettings(RESTWebServiceElem);
            }

            // get _DrvInst
            Util._tMgrProdCode tmgrProdCode = Util.TmgrProductCode; 

            foreach (XmlElement elemDrvInst in elem.SelectNodes("/TSConfig/DrvInst"))
            {
                // On these two standalone product codes, a CLXBP entry in the file is replaced by
                // a fresh default instance. Anything stored under that element is discarded. On
                // other product codes the element is built by the factory as usual.
                if (tmgrProdCode == Util._tMgrProdCode.Standalone_1769_Win10
                    || tmgrProdCode == Util._tMgrProdCode.Standalone_AdvantechARK_Linux)
                {
                    string drvLib = elemDrvInst.GetAttribute("_DrvLib");

                    // On standalone systems the CLXBP driver gets a default instance
                    if (drvLib.Equals("CLXBP"))
                    {
                        DrvInsts.Add(new DrvInst("CLXBP", "0.00"));
                        continue;
                    }
                }

                DrvInst drvInst = configObjectFactory.CreateDrvInst(elemDrvInst);
                DrvInsts.Add(drvInst);
            }

            string[] drivers;
            if (tmgrProdCode == Util._tMgrProdCode.InRack_1756_Linux
                || tmgrProdCode == Util._tMgrProdCode.InRack_1756_Win10)
                drivers = DRIVERS;
            else if (tmgrProdCode == Util._tMgrProdCode.Standalone_1769_Win10)
                drivers = TMGR69_DRIVERS;
            else
                drivers = IPC_DRIVERS;

            // Ensure that there is a DrvInst for all the possible drivers for this system configuration
            foreach (string driver in drivers)
            {
                if (!drvInsts.Contains(driver))
                    drvInsts.Add(new DrvInst(driver, "0.00"));
            }

            // get <Proj>   
            foreach (XmlElement elemProj in elem.SelectNodes("/TSConfig/Project"))
            {
                Project proj = configObjectFactory.CreateProject(elemProj);
                AddProject(proj);
            }

            // Assign project IDs
            foreach (Project proj in projects)
            {
                // IDs are handed out only after every project has been loaded. This way the search
                // sees all IDs stored in the file and never reuses one of them. An ID of 0 counts
                // as unassigned.
                if (proj.Id == 0)
                {
                    proj.Id = FindUnusedProjectID();
                }
            }

            // Get system log settings
            XmlElement systemLogSettingsElem = (XmlElement)elem.SelectSingleNode("/TSConfig/SystemLog/LogSettings");
            if (systemLogSettingsElem != null)
                systemLogSettings = new LogSettings(LogType.SYSTEM, systemLogSettingsElem);

            // Get audit log settings
            XmlElement auditLogSettingsElem = (XmlElement)elem.SelectSingleNode("/TSConfig/AuditLog/LogSettings");
            if (auditLogSettingsElem != null)
                auditLogSettings = new LogSettings(LogType.AUDIT, auditLogSettingsElem);

            XmlElement TimeSynch = (XmlElement)elem.SelectSingleNode("/TSConfig/TimeSynch");
            if (TimeSynch != null)
               TimeSyncSettings = new TimeSyncSettings(TimeSynch);
            else 
               TimeSyncSettings = new TimeSyncSettings();
            
            // Get FTP Profiles
            foreach (XmlElement elemFTPProfile in elem.SelectNodes("/TSConfig/FTPProfiles/FTPProfile"))
            {
                FtpProfile ftpProfile = new FtpProfile(elemFTPProfile);
                AddFTPProfile(ftpProfile);
            }

            // Get SMTP Profiles
            foreach (XmlElement elemSMTPProfile in elem.SelectNodes("/TSConfig/SMTPProfiles/SMTPProfile"))
            {
                SmtpProfile smtpProfile = new SmtpProfile(elemSMTPProfile);
                AddSMTPProfile(smtpProfile);
            }

            // Get User Functoids

            foreach (XmlElement elemUserFunctoids in elem.SelectNodes("/TSConfig/UserFunctoids/UserFunctoid"))
            {
                UserFunctoid uf = new UserFunctoid(configObjectFactory, elemUserFunctoids);
                // A later functoid with the same name overwrites the earlier one, so the last
                // occurrence in the file wins.
                userFunctoids[uf.Name] = uf;
            }


            // Unlike the absolute lookups above, the certificate lookups are relative to elem, so
            // they find only direct Cert children of elem. Each cert goes into the user or store
            // list according to its own Type, not according to the container element it was read
            // from.
            foreach (XmlElement elemCert in elem.SelectNodes("Cert"))
            {
                Cert cert = new Cert(elemCert);
                AddCert(cert);
            }

            XmlNode elemStoreCerts = elem.SelectSingleNode("UserCerts");
            if (elemStoreCerts != null)
            {
                foreach (XmlElement elemCert in elemStoreCerts.SelectNodes("Cert"))
                {
                    Cert cert = new Cert(elemCert);
                    AddCert(cert);
                }
            }
            XmlNode elemUserCerts = elem.SelectSingleNode("StoreCerts");
            if (elemUserCerts != null)
            {
                foreach (XmlElement elemCert in elemUserCerts.SelectNodes("Cert"))
                {
                    Cert cert = new Cert(elemCert);
                    AddCert(cert);
                }
            }

            // User functoids are handed to the FunctoidManager before references are resolved.
            FunctoidManager.Instance.UpdateUserFunctoids(userFunctoids);

            // A failure during reference resolution is logged as fatal and then swallowed. Import
            // returns normally with whatever was resolved before the exception.
            try
            {
                ResolveReferences();
            }
            catch (Exception ex)
            {
                systemLog.Fatal("Exception while resolving references", ex);
            }
        }

        public virtual XmlElement Export(XmlDocument doc)
        {
            // Start piping thru our _TS DTD that implements our XML import format 
             // This element comprises the main body. Everything else is child nodes of this.
            XmlElement elemTSConfig = doc.CreateElement("TSConfig");
            // Add attributes for this element
            elemTSConfig.SetAttribute("StartupState", this.StartupState.ToString());
            
            elemTSConfig.SetAttribute("_CfgName", name);

            elemTSConfig.SetAttribute("_ScnrVer", scannerVersion);

            elemTSConfig.SetAttribute("_ConfigId", configId);
            
            elemTSConfig.SetAttribute("_ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));

            // The path format version is always written as "1".
            elemTSConfig.SetAttribute("_CfgPathVer", "1");

            // The TSConfig element becomes the document's root, so doc must not have a root
            // element yet.
            doc.AppendChild(elemTSConfig);

            if (GeneralInfo != null)
            {
                elemTSConfig.AppendChild(GeneralInfo.Export(doc));
            }

            elemTSConfig.AppendChild(ControlStatus.Export(doc));

            elemTSConfig.AppendChild(WebServiceSettings.Export(doc));

            elemTSConfig.AppendChild(RESTWebServiceSettings.Export(doc));
            // Add driver-level info

            foreach(DrvInst drvInst in drvInsts)
            {
                elemTSConfig.AppendChild(drvInst.ExportWithChildren(doc));
            }

            // Add projects
            foreach (Project project in projects)
            {
                elemTSConfig.AppendChild(project.Export(doc));
            }

            if (systemLogSettings != null)
            {
                XmlElement elemSystemLog = doc.CreateElement("SystemLog");
                elemTSConfig.AppendChild(elemSystemLog);
                elemSystemLog.AppendChild(systemLogSettings.Export(doc));
            }

            if (auditLogSettings != null)
            {
                XmlElement elemAuditLog = doc.CreateElement("AuditLog");
                elemTSConfig.AppendChild(elemAuditLog);
                elemAuditLog.AppendChild(auditLogSettings.Export(doc));
            }

            if (TimeSyncSettings !=null)
               elemTSConfig.AppendChild(TimeSyncSettings.Export(doc));

            // The FTP, SMTP, functoid and certificate containers are written even when they are
            // empty.
            XmlElement elemFTPProfiles = doc.CreateElement("FTPProfiles");
            foreach (FtpProfile ftpProfile in FTPProfiles)
            {
                elemFTPProfiles.AppendChild(ftpProfile.Export(doc));
            }
            elemTSConfig.AppendChild(elemFTPProfiles);

            XmlElement elemSMTPProfiles = doc.CreateElement("SMTPProfiles");
            foreach (SmtpProfile smtpProfile in SMTPProfiles)
            {
                elemSMTPProfiles.AppendChild(smtpProfile.Export(doc));
            }
            elemTSConfig.AppendChild(elemSMTPProfiles);


            XmlElement elemUserFunctoids = doc.CreateElement("UserFunctoids");
            // Functoids are written in dictionary enumeration order, not in name order.
            foreach (UserFunctoid uf in userFunctoids.Values)
            {
                elemUserFunctoids.AppendChild(uf.Export(doc));
            }
            elemTSConfig.AppendChild(elemUserFunctoids);

            XmlElement elemUserCerts = doc.CreateElement("UserCerts");
            foreach (Cert cert in userCerts)
            {
                elemUserCerts.AppendChild(cert.Export(doc));
            }
            elemTSConfig.AppendChild(elemUserCerts);

            XmlElement elemStoreCerts = doc.CreateElement("StoreCerts");
            foreach (Cert cert in storeCerts)
            {
                elemStoreCerts.AppendChild(cert.Export(doc));
            }
            elemTSConfig.AppendChild(elemStoreCerts);

            return elemTSConfig;
        }

        public void AddFTPProfile(FtpProfile ftpProfile)
        {

            int ptr = 0;
            bool found = false;

            while (!found && ptr < FTPProfiles.Count)
            {

                // Same ordered insert as AddCertImpl. A profile whose name compares equal to an
                // existing one is placed in front of it.
                if (StringUtility.CompareNumericStrings(ftpProfile.Name, FTPProfiles[ptr].Name, true) <= 0)
                {
                    found = true;
                    FTPProfiles.Insert(ptr, ftpProfile);
                }

                ptr++;
            }

            if (!found)
                FTPProfiles.Add(ftpProfile);
        }
        /// <summary>
        /// Adds an SMTP Profile object into the collection
        /// Inserts the object based on the alpha-numeric order of Profile Name
        /// </summary>
        /// <param name="smtpProfile"></param>
        public void AddSMTPProfile(SmtpProfile smtpProfile)
        {

            int ptr = 0;
            bool found = false;

            while (!found && ptr < SMTPProfiles.Count)
            {

                // Same ordered insert as AddFTPProfile.
                if (StringUtility.CompareNumericStrings(smtpProfile.Name, SMTPProfiles[ptr].Name, true) <= 0)
                {
                    found = true;
                    SMTPProfiles.Insert(ptr, smtpProfile);
                }

                ptr++;
            }

            if (!found)
                SMTPProfiles.Add(smtpProfile);
        }

        /// <summary>
        /// Checks to see if a project by the specified name already exists in this
        /// config.
        /// </summary>
        /// <param name="name">Project name</param>
        /// <returns>true/false</returns>
        public bool CheckForProjectNameUsed(string name)
        {
            return Projects.Contains(name);
        }

        /// <summary>
        /// Checks if a device name is already being used in any project
        /// </summary>
        /// <param name="name">The name of the device to be tested</param>
        /// <returns>True if name is already used, false otherwise</returns>
        public bool CheckForDevNameUsed(string name)
        {
            // The answer comes from the global device dictionary, so it is reliable only after
            // references are resolved.
            return globalDevs.ContainsKey(name);
        }

        /// <summary>
        /// Clear the Config
        /// </summary>
        public void Clear()
        {
            // Only these fields, the driver instances and the projects are reset. Global devices
            // and tags, certificates, profiles, functoids and settings keep their contents.
            name = null;
            scannerVersion = null;
            configId = Guid.Empty.ToString("N");
            configVersion = 0;
            drvInsts.Clear();
            projects.Clear();
        }

        /// <summary>
        /// Execute the given command, within the context of the config and on behalf of a particular user.
        /// The version number of the command is checked before execution, and the config version number
        /// will be updated if the command changes the config and completes execution successfully.
        /// </summary>
        public CommandResponse ExecuteCommand(string username, Command cmd)
        {
            if (cmd is EditCommand editCmd)
            {
                // Commands which modify the config must specify the proper config version--and if they do, the version
                // number will be bumped. Commands which only read stuff don't care about verion checking!
                if (configVersion != editCmd.ConfigVersion)
                    return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);

                // The version is bumped before the edit runs, so the command executes against the
                // version it will leave behind. With the config at 7 and a command carrying 7, the
                // edit runs while the config is at 8. On a non-success status it drops back to 7,
                // and the same client can retry with 7.
                ++configVersion;
                CommandResponse response = undoController.ExecuteCommand(username, this, editCmd);

                // On Failure, decrement config version to back out the change.
                if (response.Status != CommandResponse.CommandStatus.Success)
                    --configVersion;

                return response;
            }
            else
            {
                return cmd.Execute(username, this);
            }
        }

        /// <summary>
        /// Check to see if username can undo the top edits in the undolist.  There can already be Locks on various
        /// resources created by other users who have edited the config since the ones in the Undolist were created.
        /// Keep those users from undoing their changes and modifing the config.
        /// </summary>
        public bool CheckUndoPermissions(string username, ISecurityProvider provider)
        {
            return undoController.CheckUndoPermissions(username, provider, this);
        }

        /// <summary>
        /// Allow the given user to execute an Undo Command if the top edits in the Undolist match
        /// the next edit to perform in the client.
        ///  <param name="username">The username of the user performing the undo</param>
        ///  <param name="cmd">The command to be executed</param>
        /// </summary>
        public CommandResponse UndoCommand(string username, UndoCommand cmd)
        {
            // Commands which modify the config must specify the proper config version--and if they do, the version
            // number will be bumped. Commands which only read stuff don't care about verion checking!
            if (configVersion != cmd.ConfigVersion)
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);

            // Same bump-then-back-out rule as ExecuteCommand. A failed undo leaves the version
            // where the client last saw it.
            ++configVersion;
            CommandResponse response = undoController.UndoCommand(username, this, cmd);
            
            // On Failure, decrement config version to back out the change.
            if (response.Status != CommandResponse.CommandStatus.Success)
                --configVersion;

            return response;
            
        }

        /// <summary>
        /// Check to see if username can redo the top edit in the redolist.  Keep the user from redoing changes if any
        /// other user has since made changes on a resource being used by username.
        /// </summary>
        public bool CheckRedoPermissions(string username, ISecurityProvider provider)
        {
            return undoController.CheckRedoPermissions(username, provider, this);
        }

        /// <summary>
        /// Allow the given user to execute a Redo Command if the top edit in the redoLIst matches
        /// the next edit to perform in the client.
        ///  <param name="username">The username of the user performing the undo</param>
        ///  <param name="cmd">The command to be executed</param>
        /// </summary>
        public CommandResponse RedoCommand(string username, RedoCommand cmd)
        {
            // Commands which modify the config must specify the proper config version--and if they do, the version
            // number will be bumped. Commands which only read stuff don't care about version checking!
            if (configVersion != cmd.ConfigVersion)
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);

            // Same bump-then-back-out rule as ExecuteCommand. A failed redo leaves the version
            // unchanged.
            ++configVersion;
            CommandResponse response = undoController.RedoCommand(username, this, cmd);

            // On Failure, decrement config version to back out the change.
            if (response.Status != CommandResponse.CommandStatus.Success)
                --configVersion;

            return response;
        }

        public virtual CommandResponse PrepareForEditCommand(string username, EditCommand cmd,
            IEnumerable<Lock> locks,
            Set<StopEntry> stopEntries, Set<ClearEntry> clearEntries)
        {
            IList<LockConflict> conflicts;
            // If any lock cannot be claimed, the conflicts are returned, and a success response is
            // returned otherwise.
            if (!lockManager.ClaimLocks(username, locks, out conflicts))
                // This is failing due to the advisory nature of locks-- if someone has claimed a resource, they must agree to not complete their transaction.
                return new LockFailedResponse(cmd.CmdId, conflicts);

            return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Add a Project to this config
        /// based on the alpha-numeric order of the project name
        /// </summary>
        /// <param name="newProj">The new project to be added</param>
        public void AddProject(Project newProj)
        {
            for (int i = 0; i < Projects.Count; i++)
            {
                // Projects are kept in name order using the same numeric-aware comparison. An
                // equal name is inserted before the existing one.
                if (StringUtility.CompareNumericStrings(newProj.Name, Projects[i].Name, true) <= 0)
                {
                    Projects.Insert(i, newProj);
                    return;
                }
            }
            Projects.Add(newProj);
        }

        /// <summary>
        /// Resolve a concrete path in this config and return the matching ConfigObject, or null
        /// if the path cannot be resolved.
        /// </summary>
        /// <param name="path">Either an {drvInst path} or an {absolute device path} or an {absolute tag path}</param>
        public ConfigObject ResolvePath(String path)
        {
            // A leading backslash splits into an empty first segment. "\CLXEIP\Dev1" gives {"",
            // "CLXEIP", "Dev1"} and is resolved through the driver instance. "Dev1\Sub" resolves
            // through the global device dictionary instead.
            string[] parts = path.Split(new char[] { '\\' });
            if (parts[0].Length == 0)
            {
                // Drv is empty; this is an implicit device path based on a {drvInst path}
                // an {empty} \ {drvInst} [\ {dev} [\ {dev} [\ {dev} ... ]]]
                // if the path is the drvInst
                DrvInst drvInst;
                if (!drvInsts.TryGetValue(parts[1], out drvInst))
                    return null;

                // A path with exactly two segments names the driver instance itself. "\CLXEIP"
                // returns that instance.
                if (parts.Length == 2 || drvInst == null)
                    return drvInst;

                return drvInst.ResolvePath(parts);
            }
            else
            {
                // Either an absolute device path, or an absolute tag path
                // { drv } \ { dev } [\ { dev } [\ {dev} ... ]]
                // or {tag}[\{Member name}]*
                // drv and at least on dev  OR At least one tag
                DevInst dev;
                // Global devices are checked before global tags. A name present in both
                // dictionaries therefore resolves to the device.
                if (globalDevs.TryGetValue(parts[0], out dev))
                {
                    if (parts.Length == 1)
                        return dev;

                    return dev.ResolvePath(parts, 1);

                }

                TagInst tag;
                // Only the first segment is looked up here. For "Tag1\Member", the TagInst for
                // Tag1 itself is returned.
                if (globalTags.TryGetValue(parts[0], out tag))
                    return tag;


                return null;
            }
        }

        public ConfigObject ResolvePhysicalPath(String path)
        {
            // This method assumes the driver-rooted form, "\{drvInst}\{dev}...". It indexes
            // parts[1] without checking whether the first segment is empty.
            string[] parts = path.Split(new char[] { '\\' });
            // an {empty} \ {drvInst} [\ {dev} [\ {dev} [\ {dev} ... ]]]
            // if the path is the drvInst
            DrvInst drvInst;
            if (!drvInsts.TryGetValue(parts[1], out drvInst))
                return null;

            if (parts.Length == 2 || drvInst == null)
                return drvInst;

            return drvInst.ResolvePhysicalPath(parts);
        }

        public DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID)
        {
            // Devices are searched in dictionary enumeration order, and each device is asked to
            // search itself. The first non-null hit is returned.
            foreach( var keyVal in globalDevs )
            {
                DevInst tmp = keyVal.Value.GetDeviceFromSerialNumberAndVendorID(serialNumber, vendorID);
                if (tmp != null)
                    return tmp;
            }
            return null;
        }

        public Project ResolveProject(string path)
        {
            // Project paths look like "\Proj". The split gives {"", "Proj"}; the empty first
            // segment is not checked, and only the second is used.
            string[] parts = path.Split(new char[] { '\\' });
            if (parts.Length != 2)
                return null;

            Project project;
            projects.TryGetValue(parts[1], out project);
            return project;
        }

        public Adapter ResolveAdapter(string path)
        {
            // Adapter paths must have exactly three segments, as in "\Proj\Adapter1". Any other
            // count gives null.
            string[] parts = path.Split(new char[] { '\\' });
            if (parts.Length != 3)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            Adapter adapter;
            project.Adapters.TryGetValue(parts[2], out adapter);
            return adapter;
        }

        public Endpoint ResolveEndpoint(string path)
        {
            if (path == null)
                return null;
            
            // Endpoint paths must have exactly four segments: "\Proj\Adapter\Endpoint". A null
            // path returns null instead of throwing.
            string[] parts = path.Split(new char[] { '\\' });
            if (parts.Length != 4)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            Adapter adapter;
            if (!project.Adapters.TryGetValue(parts[2], out adapter))
                return null;

            Endpoint endpoint;
            adapter.Endpoints.TryGetValue(parts[3], out endpoint);

            return endpoint;
        }

        public Trigger ResolveTrigger(string path)
        {
            string[] parts = path.Split(new char[] { '\\' });
            if (parts.Length != 4)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            Adapter adapter;
            if (!project.Adapters.TryGetValue(parts[2], out adapter))
                return null;

            Trigger trigger;
            adapter.Triggers.TryGetValue(parts[3], out trigger);

            // A call to Trigger.GetTagTriggerDevice() EXPECTS this function to return null if the trigger doesn't exist !!!
            return trigger;
        }

        public Map ResolveMap(string path)
        {
            string[] parts = path.Split(new char[] { '\\' });
            // A three-segment path returns the top-level map. With four or more segments, the
            // fourth is looked up as a submap of a CompoundMap. Segments after the fourth are not
            // examined.
            if (parts.Length < 3)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            Map map;
            if (!project.Maps.TryGetValue(parts[2], out map))
                return null;

            if (parts.Length == 3)
                return map; // Return the top-level map...

            CompoundMap compoundMap = map as CompoundMap;
            if (compoundMap != null)
                return compoundMap.GetSubmap(parts[3]); // Look for submap...

            // Parts > 3 means that we are requesting a submap in the adapter, and the map name isn't a compound map.
            // So we should have no matches. We could argue that we could return the normal map as a match, but ...
            return null;
        }

        public Schema ResolveSchema(string path)
        {
            string[] parts = path.Split(new char[] { '\\' });
            // Schema paths must have exactly three segments: "\Proj\Schema".
            if (parts.Length != 3)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            Schema schema;
            project.Schemas.TryGetValue(parts[2], out schema);
            return schema;
        }

        public MessagePath ResolveMessagePath(string path)
        {
            string[] parts = path.Split(new char[] { '\\' });
            // Message path paths must have exactly three segments: "\Proj\Path1".
            if (parts.Length != 3)
                return null;

            Project project;
            if (!projects.TryGetValue(parts[1], out project))
                return null;

            // NOTE: It's OK to return null if the messagePath doesn't exist!
            MessagePath messagePath;
            project.MessagePaths.TryGetValue(parts[2], out messagePath);
            return messagePath;
        }

        #region UISchema accessors
        public UISchema ResolveUISchema(string path)
        {
            if( path == null) 
                return null;

            // The path must start with a backslash and contain a second one. For
            // "\Proj\Rest\More", the project is "Proj" and "Rest\More" is passed on to that
            // project.
            if (0 == path.Length || path[0] != '\\')
                return null;

            int pos = path.IndexOf('\\', 1);
            if (pos < 0)
                return null;

            String projStr = path.Substring(1, pos - 1);
            Project project;
            if (!projects.TryGetValue(projStr, out project))
                return null;

            return project.ResolveUISchema(path.Substring(pos + 1));
        }

        public UISchema ResolveUISchemaUsingType(string path, SchemaType type)
        {
            // Database and Prototype schema types use their own dictionaries. Every other type
            // falls back to the general UI schema lookup.
            switch (type)
            {
                case SchemaType.Database:
                    return ResolveUITablesAndViews(path);
                case SchemaType.Prototype:
                    return ResolveUIPrototype(path);
                default:
                    return ResolveUISchema(path);
            }

        }

        public UISchema ResolveUITablesAndViews(string path)
        {
            if (path == null)
                return null;

            if (0 == path.Length || path[0] != '\\')
                return null;

            int pos = path.IndexOf('\\', 1);
            if (pos < 0)
                return null;

            String projStr = path.Substring(1, pos - 1);
            Project project;
            if (!projects.TryGetValue(projStr, out project))
                return null;

            return project.ResolveUITablesAndViews(path.Substring(pos + 1));
        }

        public UISchema ResolveUIPrototype(string path)
        {
            // Same parsing as ResolveUISchema, but a null path throws here, because there is no
            // null check.
            if (0 == path.Length || path[0] != '\\')
                return null;

            int pos = path.IndexOf('\\', 1);
            if (pos < 0)
                return null;

            String projStr = path.Substring(1, pos - 1);
            Project project;
            if (!projects.TryGetValue(projStr, out project))
                return null;

            return project.ResolveUIPrototype(path.Substring(pos + 1));
        }
        #endregion

        #region Certificate accessors

        public Cert ResolveCert(Cert.CertType type, string name)
        {
            Cert cert;

            switch (type)
            {
                // Any type other than Store is treated as User.
                case Cert.CertType.User:
                default:
                    // Every certificate accessor locks the collection it touches. Reads and
                    // replacements of one list never interleave.
                    lock (userCerts)
                        userCerts.TryGetValue(name, out cert);
                    break;
                case Cert.CertType.Store:
                    lock (storeCerts)
                        storeCerts.TryGetValue(name, out cert);
                    break;
            }
            return cert;
        }

        /// <summary>
        /// Insert a new cert into the right order.
        /// </summary>
        /// <param name="cert"></param>
        public void AddCert(Cert cert)
        {
            switch (cert.Type)
            {
                case Cert.CertType.User:
                default:
                    lock (userCerts)
                        AddCertImpl(cert, userCerts);
                    break;
                case Cert.CertType.Store:
                    lock (storeCerts)
                        AddCertImpl(cert, storeCerts);
                    break;
            }
        }

        /// <summary>
        /// This is an ordered insert. The new cert goes before the first entry whose name compares
        /// greater than or equal to it. If none does, it is appended. The list stays sorted only if
        /// every insertion goes through here.
        /// </summary>
        private void AddCertImpl(Cert cert, ObsConfigObjCollection<Cert> certCollection)
        {
            int ptr = 0;
            bool found = false;

            while (!found && ptr < certCollection.Count)
            {

                if (StringUtility.CompareNumericStrings(cert.Name, certCollection[ptr].Name, true) <= 0)
                {
                    found = true;
                    certCollection.Insert(ptr, cert);
                }

                ptr++;
            }

            if (!found)
                certCollection.Add(cert);
        }
        public void RemoveCert(Cert.CertType type, string certName)
        {
            switch (type)
            {
                case Cert.CertType.User:
                default:
                    lock(userCerts)
                        userCerts.Remove(certName);
                    break;
                case Cert.CertType.Store:
                    lock(storeCerts)
                        storeCerts.Remove(certName);
                    break;
            }
        }

        public Cert GetCert(Cert.CertType type, string certName)
        {
            switch (type)
            {
                case Cert.CertType.User:
                default:
                    lock (userCerts)
                    {
                        Cert tmp;
                        userCerts.TryGetValue(certName, out tmp);
                        return tmp;
                    }

                case Cert.CertType.Store:
                    lock (storeCerts)
                    {
                        Cert tmp;
                        storeCerts.TryGetValue(certName, out tmp);
                        return tmp;
                    }
            }
        }

        public IList<Cert> GetCerts(Cert.CertType type)
        {
            IList<Cert> retList = new List<Cert>();

            switch (type)
            {
                case Cert.CertType.User:
                default:
                    lock (userCerts)
                    {
                        foreach (Cert cert in userCerts)
                        {
                            // Callers receive clones. Changing a returned Cert does not touch the
                            // stored one.
                            retList.Add(cert.Clone() as Cert);
                        }
                        return retList;
                    }
                case Cert.CertType.Store:
                    lock(storeCerts)
                    {
                        foreach (Cert cert in storeCerts)
                        {
                            retList.Add(cert.Clone() as Cert);
                        }
                        return retList;
                    }
            }

        }

        public void ReplaceCerts(Cert.CertType type, IList<Cert> certList)
        {
            switch (type)
            {
                case Cert.CertType.User:
                default:
                    lock (userCerts)
                    {
                        // Clearing and refilling happen under a single lock, so a concurrent
                        // reader sees either the old list or the complete new one.
                        userCerts.Clear();
                        foreach (Cert cert in certList)
                        {
                            AddCertImpl(cert, userCerts);
                        }
                    }
                    break;
                case Cert.CertType.Store:
                    lock (storeCerts)
                    {
                        storeCerts.Clear();
                        foreach (Cert cert in certList)
                        {
                            AddCertImpl(cert, storeCerts);
                        }
                    }
                    break;
            }
        }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 GetX509Cert(Cert.CertType type, string certName, out string errmsg)
        {
            Cert tmp = GetCert(type, certName);
            if (tmp == null)
            {
                // Not finding the Cert is reported through errmsg, with a null return. Otherwise
                // the Cert's own conversion sets errmsg.
                errmsg = "X509 Certificate not found";
                return null;
            }

            return tmp.GetX509Cert(out errmsg);
           
        }

        #endregion

        #region Query delegates

        /// <summary>
        /// Tests for name validity. "Name" means anything which has a name-- a Tag, Schema, Map, StructDef, Adapter, TagGroup, or NameDef
        /// </summary>
        public static bool IsTagNameValid(string name, out String err)
        {
            if (!IsNameValid(name, out err))
                return false;

            // Tag names follow every general name rule and must also contain no '.' anywhere.
            if (name.Contains('.'))
            {
                err = "Invalid name. Tag names cannot contain the '.' character.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// This simply forwards to the static check. thisObject is ignored.
        /// </summary>
        [Obsolete("Use the static 2-parameter version")]
        public bool IsNameValid(string name, object thisObject, out string errorMessage)
        {
            return IsNameValid(name, out errorMessage);
        }

        /// <summary>
        /// Tests for name validity. "Name" means anything which has a name-- a Tag, Schema, Map, StructDef, Adapter, TagGroup, or NameDef
        /// </summary>
        public static bool IsNameValid(string name, out String err)
        {
            // The checks run in this order: empty, length, first character, middle characters,
            // last character. The first failure sets err and stops.
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid name. The name is blank.";
                return false;
            }

            // The maximum length comes from SystemLimits at call time, so the limit can differ
            // without a change here.
            if (name.Length > SystemLimits.Instance.MaxNameLength)
            {
                err = "Invalid name. Names must be " + SystemLimits.Instance.MaxNameLength + " characters or less.";
                return false;
            }

            char ch = name[0];
            if (!ValidFirstChar(ch))
            {
                if (Char.IsDigit(ch))
                    err = "Digits are not allowed as the first character in a name.";
                else if (ch == '.')
                {
                    err = "'.' is not allowed as the first character in a name.";
                }

                else // other characters, including whitespace
                    err = "Invalid character '" + ch + "' in name.";

                return false;
            }
            // Test middle chars
            for (int i = 1, n = name.Length - 1; i < n; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    if (name[i] == ' ')
                        err = "Spaces are not allowed in names.";
                    else
                        err = "Invalid character '" + name[i] + "' in name.";

                    return false;
                }
            }
            // '_' is allowed at the start and in the middle but not at the end. '.' is allowed in
            // the middle and at the end but not at the start. "_a.b" and "a." are valid, while
            // "a_" and ".a" are not.
            ch = name[name.Length - 1];
            if (!ValidLastChar(ch))
            {
                err = "The " + ch + " character is not allowed as the last character in a name.";
                return false;
            }

            // On success, err is still set, so callers must test the return value and not err.
            err = "Name is valid";
            return true;
        }

        private static bool ValidFirstChar(char ch)
        {
            return Char.IsLetter(ch) || ch == '_';
        }
        private static bool ValidChar(char ch)
        {
            return Char.IsLetterOrDigit(ch) || ch == '_' || ch == '.';
        }
        private static bool ValidLastChar(char ch)
        {
            return Char.IsLetterOrDigit(ch) || ch == '.';
        }

        public static bool IsUsernameValid(string name, out String err)
        {
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid username. The username is blank.";
                return false;
            }

            // Every character, including the first and last, must be a letter, a digit or one of
            // the listed symbols. Whitespace is never accepted.
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidUsernameChar(name[i]))
                {
                    if (name[i] == ' ')
                        err = "Spaces are not allowed in usernames.";
                    else
                        err = "Invalid character '" + name[i] + "' in username.";

                    return false;
                }
            }

            err = "Username is valid";
            return true;
        }

        // Letters, digits and the allowed special characters (no whitespace) are valid in a username.
        private static bool ValidUsernameChar(char ch)
        {
            if (Char.IsLetterOrDigit(ch))
                return true;

            switch (ch)
            {
                case '!':
                case '#':
                case '$':
                case '%':
                case '&':
                case '\'':
                case '(':
                case ')':
                case '-':
                case '.':
                case '@':
                case '^':
                case '_':
                case '{':
                case '}':
                case '~':
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Pre-command utilities

        public void RemovePathReferences(string pathName, out ObsConfigObjCollection<Trigger> editedTriggers)
        {
            editedTriggers = new ObsConfigObjCollection<Trigger>();
            foreach (Project project in Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    foreach (Trigger oldTrigger in adapter.Triggers)
                    {
                        // Triggers are cloned before the reference is removed. Only the edited
                        // clones are returned, and the live triggers stay as they are.
                        Trigger newTrigger = oldTrigger.Clone() as Trigger;
                        if (newTrigger.RemoveMessagePathReference(pathName))
                        {
                            editedTriggers.Add(newTrigger);
                        }
                    }
                }
            }
        }

        public Dictionary<string, Trigger> GetMessagePathTriggers(UIConfigObjectFactory factory, string projectName, string oldPath, MessagePath path)
        {
            var triggers = new Dictionary<string, Trigger>();

            // A null or empty project name searches all projects. An unknown name adds nothing.
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    project.GetMessagePathTriggers(this, factory, oldPath, path, triggers);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    Projects[projectName].GetMessagePathTriggers(this, factory, oldPath, path, triggers);
                }
            }
            return triggers;
        }

        public EditCommand CreateAdapterWithSchemaDependenciesEditCommands(string projectName, EditAdapterCommand cmd)
        {
            // An unknown project name throws instead of returning the command unchanged.
            if (!projects.Contains(projectName))
                throw new Exception("Fatal project not found error.");

            Project project = projects[cmd.ProjectName];

            UISchema uiSchema;
            // UI schemas and prototypes are matched by the adapter's old name. Each match is
            // cloned, renamed to the new name, and pointed at the new adapter settings.
            project.UITablesAndViews.TryGetValue(cmd.OldSettings.Name, out uiSchema);

            UISchema uiPrototype;
            project.UIPrototypes.TryGetValue(cmd.OldSettings.Name, out uiPrototype);

            Dictionary<string, MessagePath> newPaths = new Dictionary<string, MessagePath>();
            CheckForAdapterChangeInMessagePaths(projectName, cmd.OldSettings.Path, cmd.NewSettings.Path, newPaths);

            Dictionary<string, Map> newMaps = new Dictionary<string, Map>();
            // Map dependencies are collected only when the old settings are a DbAdapter. Message
            // path and endpoint dependencies are collected for every adapter type.
            if (cmd.OldSettings is DbAdapter)
            {
                CheckForAdapterChangeInMaps(projectName, cmd.OldSettings.Path, cmd.NewSettings.Path, newMaps);
            }

            Dictionary<string, Endpoint> newEndpoints = new Dictionary<string, Endpoint>();
            CheckForAdapterChangeInEndpoints(projectName, cmd.OldSettings.Path, cmd.NewSettings.Path, newEndpoints);

            if (newPaths.Count > 0 || 
                newMaps.Count > 0 || 
                newEndpoints.Count > 0 || 
                uiSchema != null || 
                uiPrototype != null)
            {
                CompositeEditCommand compositeCommand;
                // When only UI schemas depend on the adapter, a plain composite holding the
                // adapter command is built here, and the UI edits are then appended to it.
                if (newPaths.Count > 0 || newMaps.Count > 0 || newEndpoints.Count > 0)
                {
                    // Make Composite edit command out of the edit adapter command plus dependent edit commands.
                    compositeCommand = CreateDependenciesEditCommands(cmd, null, null, newMaps, null, newPaths, newEndpoints);
                }
                else
                {
                    compositeCommand = new CompositeEditCommand(cmd.ConfigVersion);
                    compositeCommand.AddCommand(cmd);
                }

                if (uiSchema != null)
                {
                    UISchema newUiSchema = uiSchema.Clone() as UISchema;
                    newUiSchema.Name = cmd.NewSettings.Name;
                    newUiSchema.HostAdapter = cmd.NewSettings as ISchemaProvider;

                    EditUISchemaCommand editUiSchemaCommand = new EditUISchemaCommand(this, project.Name, SchemaGroup.Schema,
                                    uiSchema, newUiSchema);
                    compositeCommand.AddCommand(editUiSchemaCommand);
                }

                if (uiPrototype != null)
                {
                    UISchema newUiPrototype = uiPrototype.Clone() as UISchema;
                    newUiPrototype.Name = cmd.NewSettings.Name;
                    newUiPrototype.HostAdapter = cmd.NewSettings as ISchemaProvider;

                    EditUISchemaCommand editUiPrototypeCommand = new EditUISchemaCommand(this, project.Name, SchemaGroup.Prototype,
                            uiPrototype, newUiPrototype);
                    compositeCommand.AddCommand(editUiPrototypeCommand);
                }

                return compositeCommand;
            }
            else
            {
                // With no dependents, the original command is returned unwrapped.
                return cmd;
            }
        }
        /// <summary>
        /// This method is called for each new Command by the ConfigController, giving the Config an opportunity to 
        /// change it, which it does by wrapping the original command in a Composite Command, only returning the original
        /// command if there are no changes needed.
        /// </summary>
        public CompositeEditCommand CreateDependenciesEditCommands(EditCommand cmd,
                                                            ControlStatus newControlStatus,
                                                            Dictionary<string, Project> newProjects,
                                                            Dictionary<string, Map> newMaps,
                                                            Dictionary<string, Trigger> newTriggers,
                                                            Dictionary<string, MessagePath> newPaths,
                                                            Dictionary<string, Endpoint> newEndpoints)
        {
            // The original command always comes first and sets the composite's version. The
            // dependent edits follow in a fixed order: control status, projects, maps, triggers,
            // message paths, endpoints.
            CompositeEditCommand compositeCommand = new CompositeEditCommand( cmd.ConfigVersion );
            compositeCommand.AddCommand( cmd );

            if (newControlStatus != null)
            {
                EditControlStatusCommand controlStatusCommand = new EditControlStatusCommand(this, newControlStatus);
                compositeCommand.AddCommand(controlStatusCommand);
            }

            if (newProjects != null)
            {
                foreach (KeyValuePair<string, Project> pair in newProjects)
                {
                    // Each key must name an existing project, because the indexer is used to fetch
                    // the old copy.
                    Project oldProj = projects[pair.Key];
                    EditProjectCommand editProjCommand = new EditProjectCommand(ConfigVersion, oldProj, pair.Value);
                    compositeCommand.AddCommand(editProjCommand);
                }
            }

            if (newMaps != null)
            {
                foreach (KeyValuePair<string, Map> pair in newMaps)
                {
                    Project project = pair.Value.Project;
                    // The old map is found by the new map's own project and name, so a dependent
                    // edit cannot rename a map.
                    Map oldMap = project.Maps[pair.Value.Name];
                    EditMapCommand editMapCommand = new EditMapCommand(ConfigVersion, project.Name, oldMap, pair.Value);
                    compositeCommand.AddCommand(editMapCommand);
                }
            }

            if (newTriggers != null)
            {
                foreach (KeyValuePair<string, Trigger> pair in newTriggers)
                {
                    Adapter adapter = pair.Value.Adapter;
                    // The old trigger is looked up by the new trigger's name in its adapter.
                    Trigger oldTrigger = adapter.Triggers[pair.Value.Name];
                    EditTriggerCommand editTriggerCommand = new EditTriggerCommand(ConfigVersion, adapter.Path, oldTrigger, pair.Value);
                    compositeCommand.AddCommand(editTriggerCommand);
                }
            }

            if (newPaths != null)
            {
                foreach (KeyValuePair<string, MessagePath> pair in newPaths)
                {
                    Project project = pair.Value.Project;
                    MessagePath oldPath = project.MessagePaths[pair.Value.Name];
                    EditMessagePathCommand editMessagePathCommand = new EditMessagePathCommand(this, project.Name, oldPath, pair.Value);
                    compositeCommand.AddCommand(editMessagePathCommand);
                }
            }

            if (newEndpoints != null)
            {
                foreach (KeyValuePair<string, Endpoint> pair in newEndpoints)
                {
                    Adapter adapter = pair.Value.Adapter;
                    Endpoint oldEndpoint = adapter.Endpoints[pair.Value.Name];
                    EditEndpointCommand editEndpointCommand = new EditEndpointCommand(this, adapter.Path, oldEndpoint, pair.Value);
                    compositeCommand.AddCommand(editEndpointCommand);
                }
            }
            return compositeCommand;
        }

        /// <summary>
        /// Returns true if the config time settings indicate that this device name is used.
        /// </summary>
        /// <param name="oldDevName">Name of the device to find in time settings</param>
        /// <returns>True if the device is used in the time settings. False, otherwise.</returns>
        public bool CheckForDeviceChangeInTimeSettings(string oldDevName)
        {

            foreach (SyncSource source in TimeSyncSettings.Sources)
            {
                // Matching is exact string equality on the device path.
                if (source.DevPath == oldDevName)
                    return true;
            }

            foreach (SyncDest dest in TimeSyncSettings.Dests)
            {
                if (dest.DevPath == oldDevName)
                    return true;
            }

            return false;

        }

        private EditCommand GetDeviceTimeSettingsEditCommand(string oldDevName, string newDevName)
        {
            if (CheckForDeviceChangeInTimeSettings(oldDevName))
            {
                return new TimeSettingsRenameCommand(configVersion, oldDevName, newDevName);
            }
            return null;
        }

        public EditCommand CreateDeviceEditCommands(EditCommand cmd, string oldDevName, string newDevName,
                                                                ControlStatus newControlStatus,
                                                                Dictionary<string, Project> newProjects,
                                                                Dictionary<string, Map> newMaps,
                                                                Dictionary<string, Trigger> newTriggers,
                                                                Dictionary<string, MessagePath> newPaths,
                                                                Dictionary<string, Endpoint> newEndpoints)
        {
            var timeSettingsCommand = GetDeviceTimeSettingsEditCommand(oldDevName, newDevName);

            // All six dictionaries must be non-null, because their Count is read. Only
            // newControlStatus may be null.
            if (newControlStatus != null || newProjects.Count > 0 || newMaps.Count > 0 || 
                    newTriggers.Count > 0 || newPaths.Count > 0 || newEndpoints.Count > 0)
            {
                var compositeCommand = CreateDependenciesEditCommands(cmd, newControlStatus, newProjects, newMaps, newTriggers, newPaths, newEndpoints);
                // Any time-settings rename is appended after all other dependent edits.
                if (timeSettingsCommand != null)
                {
                    compositeCommand.AddCommand(timeSettingsCommand);
                }
                return compositeCommand;
            }
            else if (timeSettingsCommand != null)
            {
                // If only the time settings refer to the device, the original command is wrapped
                // together with just the rename command.
                var compositeCommand = new CompositeEditCommand(configVersion);
                compositeCommand.AddCommand(cmd);
                compositeCommand.AddCommand(timeSettingsCommand);
                return compositeCommand;
            }
            else
            {
                return cmd;
            }
        }

        public void CheckForAdapterChangeInMessagePaths(string projectName, string oldAdapterPath, string newAdapterPath, Dictionary<string, MessagePath> newPaths)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    project.CheckForAdapterChangeInMessagePaths(oldAdapterPath, newAdapterPath, newPaths);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    Projects[projectName].CheckForAdapterChangeInMessagePaths(oldAdapterPath, newAdapterPath, newPaths);
                }
            }
        }

        public void CheckForAdapterChangeInMaps(string projectName, string oldAdapterPath, string newAdapterPath, Dictionary<string, Map> newMaps)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    project.CheckForAdapterChangeInMaps(oldAdapterPath, newAdapterPath, newMaps);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    Projects[projectName].CheckForAdapterChangeInMaps(oldAdapterPath, newAdapterPath, newMaps);
                }
            }
        }

        public void CheckForAdapterChangeInEndpoints(string projectName, string oldAdapterPath, string newAdapterPath, Dictionary<string, Endpoint> newEndpoints)
        {
            // Endpoint dependencies are found through the old adapter. If the old path does not
            // resolve, nothing is added.
            Adapter adapter = ResolveAdapter(oldAdapterPath);
            if (adapter != null)
            {
                adapter.CheckForAdapterChangeInEndpoints(this, projectName, newAdapterPath, newEndpoints);
            }
        }

        public void CheckForEndpointChangeInEndpoints(string projectName, string oldEndpointPath, string newEndpointPath, Dictionary<string, Endpoint> newEndpoints)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    project.CheckForEndpointChangeInEndpoints(oldEndpointPath, newEndpointPath, newEndpoints);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    Projects[projectName].CheckForEndpointChangeInEndpoints(oldEndpointPath, newEndpointPath, newEndpoints);
                }
            }
        }

        public void CheckForEndpointChangeInMessagePaths(string projectName, string oldEndpointPath, string newEndpointPath, Dictionary<string, MessagePath> newPaths)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    project.CheckForEndpointChangeInMessagePaths(oldEndpointPath, newEndpointPath, newPaths);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    Projects[projectName].CheckForEndpointChangeInMessagePaths(oldEndpointPath, newEndpointPath, newPaths);
                }
            }
        }

        public void GenerateDependentMessagePathSchemas(string projectName, string oldMapPath, Map newMap, 
            Dictionary<string, MessagePath> paths, bool validateMaxRows)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                  project.GenerateDependentMessagePathSchemas(this, oldMapPath, newMap, paths, validateMaxRows);
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                  Projects[projectName].GenerateDependentMessagePathSchemas(this, oldMapPath, newMap, paths, validateMaxRows);
                }
            }
        }

        /// <summary>
        /// Determines if a Map is in use anywhere
        /// </summary>
        /// <param name="projectName">Project name. If empty string or null, all projects are searched</param>
        /// <param name="mapPath">Path to the map</param>
        /// <param name="usedByList">Output list of places where map is used</param>
        /// <returns>true if the map is used, false otherwise</returns>
        public bool MapInUse(string projectName, string mapPath, List<NeedsEditInfo> usedByList)
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(projectName))
            {
                // Every project is searched even after a hit, so usedByList is complete.
                foreach (Project project in projects)
                {
                    if (project.MapInUse(mapPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    if (Projects[projectName].MapInUse(mapPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if an Endpoint is in use anywhere
        /// </summary>
        /// <param name="projectName">Project name. If empty string or null, all projects are searched</param>
        /// <param name="endpointPath">Path to the endpoint</param>
        /// <param name="usedByList">Output list of places where endpoint is used</param>
        /// <returns>true if the endpoint is used, false otherwise</returns>
        public bool EndpointInUse(string projectName, string endpointPath, List<NeedsEditInfo> usedByList)
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    if (project.EndpointInUse(endpointPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    if (Projects[projectName].EndpointInUse(endpointPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if an adapter is used by another adapter
        /// </summary>
        /// <param name="projectName">Project name. If empty string or null, all projects are searched</param>
        /// <param name="adapter">Adapter to determine its usage by another adapter</param>
        /// <param name="usedByList">The list of strings that indicate that the adapter is being used</param>
        /// <returns>true if is used, false otherwise</returns>
        public bool AdapterInUse(string projectName, Adapter adapter, List<NeedsEditInfo> usedByList)
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    if (project.AdapterInUse(adapter, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    if (Projects[projectName].AdapterInUse(adapter, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a UISchema is in use anywhere
        /// </summary>
        /// <param name="projectName">Project name. If empty string or null, all projects are searched</param>
        /// <param name="uiSchemaPath">Path to the UISchema</param>
        /// <param name="usedByList">Output list of places where UISchema is used</param>
        /// <returns>true if the UISchema is used, false otherwise</returns>
        public bool UISchemaInUse(string projectName, string uiSchemaPath, List<NeedsEditInfo> usedByList)
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    if (project.UISchemaInUse(uiSchemaPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    if (Projects[projectName].UISchemaInUse(uiSchemaPath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a UIPrototype is in use anywhere
        /// </summary>
        /// <param name="projectName">Project name. If empty string or null, all projects are searched</param>
        /// <param name="uiPrototypePath">Path to the UIPrototype</param>
        /// <param name="usedByList">Output list of places where UIPrototype is used</param>
        /// <returns>true if the UIPrototype is used, false otherwise</returns>
        public bool UIPrototypeInUse(string projectName, string uiPrototypePath, List<NeedsEditInfo> usedByList)
        {
            bool retVal = false;
            if (String.IsNullOrEmpty(projectName))
            {
                foreach (Project project in projects)
                {
                    if (project.UIPrototypeInUse(uiPrototypePath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            else
            {
                if (Projects.Contains(projectName))
                {
                    if (Projects[projectName].UIPrototypeInUse(uiPrototypePath, usedByList))
                    {
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if an SMTP Profile is in use anywhere
        /// </summary>
        /// <param name="profileName">Name of the Profile to test</param>
        /// <param name="usedByList">Output list of places where Profile is used</param>
        /// <returns>true if the Profile is used anywhere, false otherwise</returns>
        public bool SMTPProfileInUse(string profileName, List<String> usedByList)
        {
            bool retVal = false;

            // Search in all projects and all adapters for use.
            foreach (Project project in projects)
            {
                if (project.SMTPProfileInUse(profileName, usedByList))
                {
                    retVal = true;
                }
            }

            // Every project and both logs are checked without stopping early, so usedByList
            // gathers every use.
            if (systemLogSettings != null && systemLogSettings.SMTPProfileInUse(profileName, usedByList, "the system log"))
            {
                retVal = true;
            }

            if (auditLogSettings != null && auditLogSettings.SMTPProfileInUse(profileName, usedByList, "the audit log"))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Determines if an FTP Profile is in use anywhere
        /// </summary>
        /// <param name="profileName">Name of the Profile to test</param>
        /// <param name="usedByList">Output list of places where Profile is used</param>
        /// <returns>true if the Profile is used anywhere, false otherwise</returns>
        public bool FTPProfileInUse(string profileName, List<String> usedByList)
        {
            bool retVal = false;

            // Search in all projects and all adapters for use.
            foreach (Project project in projects)
            {
                if (project.FTPProfileInUse(profileName, usedByList))
                {
                    retVal = true;
                }
            }

            // Every project and both logs are checked without stopping early, so usedByList
            // gathers every use.
            if (systemLogSettings != null && systemLogSettings.FTPProfileInUse(profileName, usedByList, "the system log"))
            {
                retVal = true;
            }

            if (auditLogSettings != null && auditLogSettings.FTPProfileInUse(profileName, usedByList, "the audit log"))
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// the entire database for any map which references the device.
        /// </summary>
        /// <param name="factory">The UIConfigObjectFactory needed to make the change</param>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newMaps">The list of Maps we will create from the Map copies we made that needed changing</param>
        public void CheckForDeviceChangeInMaps(UIConfigObjectFactory factory, string oldDevName,
            string newDevName, out Dictionary<string, Map> newMaps)
        {
            newMaps = new Dictionary<string, Map>();
            foreach (Project project in Projects)
            {
                foreach (Map oldMap in project.Maps)
                {
                    // Each map is cloned before the rename is tried. Only changed clones are kept,
                    // and the live maps are never modified.
                    Map newMap = oldMap.Clone() as Map;
                    if(newMap.ChangeDeviceName(this, factory, oldDevName, newDevName))
                    {
                        newMaps.Add(newMap.Path, newMap);
                    }
                }
            }
        }

        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// the entire database for any Message Path which references the device.
        /// </summary>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newPaths">The list of Paths we will create from the MessagePath copies we made that needed changing</param>
        public void CheckForDeviceChangeInMessagePaths(string oldDevName, string newDevName,
            out Dictionary<string, MessagePath> newPaths)
        {
            newPaths = new Dictionary<string, MessagePath>();
            foreach (Project project in Projects)
            {
                foreach (MessagePath oldPath in project.MessagePaths)
                {
                    oldPath.ChangeDeviceName(oldDevName, newDevName, newPaths);
                }
            }
        }

        /// <summary>
        /// Device has changed, check anywhere the config copy of control status via tag has a device.
        /// </summary>
        /// <param name="oldDevName">Old device path</param>
        /// <param name="newDevName">New device path</param>
        /// <param name="newControlStatus">If the Control Status control tag path changed, this is the ControlStatus object.</param>
        public void CheckForDeviceChangeInControlStatus(string oldDevName, string newDevName,
                                        out ControlStatus newControlStatus)
        {
            newControlStatus = null;
            string newName;
            // The control and status tag paths are checked whatever the control method. When both
            // change, they share one clone.
            if (ControlStatus != null)
            {
                if (!String.IsNullOrEmpty(ControlStatus.ControlTagPath) &&
                 Util.ChangePathDeviceName(oldDevName, newDevName, ControlStatus.ControlTagPath, out newName))
                {
                    newControlStatus = ControlStatus.Clone() as ControlStatus;
                    newControlStatus.ControlTagPath = newName;
                }

                if (!String.IsNullOrEmpty(ControlStatus.StatusTagPath) &&
                    Util.ChangePathDeviceName(oldDevName, newDevName, ControlStatus.StatusTagPath, out newName))
                {
                    if (newControlStatus == null)
                    {
                        newControlStatus = ControlStatus.Clone() as ControlStatus;
                    }
                    newControlStatus.StatusTagPath = newName;
                }
            }
        }

        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// all projects for devices being used for project status.
        /// </summary>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newProjects">The list of projects we changed (New projects list)</param>
        public void CheckForDeviceChangeInProjects(string oldDevName, string newDevName,
            out Dictionary<string, Project> newProjects)
        {
            newProjects = new Dictionary<string, Project>();
            string newName;
            foreach (Project project in Projects)
            {
                if (!String.IsNullOrEmpty(project.StatusTagPath) &&
                 Util.ChangePathDeviceName(oldDevName, newDevName, project.StatusTagPath, out newName))
                {
                    // The changed project is a settings copy holding the renamed status tag path.
                    // It is keyed by the old project's name.
                    Project newProject = new Project();
                    newProject.CopySettings(project);
                    newProject.StatusTagPath = newName;
                    newProjects.Add(project.Name, newProject);
                }
            }
        }

        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// the entire database for any Trigger which references the device.
        /// </summary>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newTriggers">The list of Triggers we will create from the Trigger copies we made that needed changing</param>
        public void CheckForDeviceChangeInTriggers(string oldDevName, string newDevName,
            out Dictionary<string, Trigger> newTriggers)
        {
            newTriggers = new Dictionary<string, Trigger>();
            foreach (Project project in Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    foreach (var oldTrigger in adapter.Triggers)
                    {
                        Boolean changed = false;
                        Trigger newTrigger;
                        // The clone is reused if this trigger's path is already in the dictionary.
                        // All three rename passes act on one copy, and each path is added at most
                        // once.
                        if (!newTriggers.TryGetValue(oldTrigger.Path, out newTrigger))
                        {
                            newTrigger = oldTrigger.Clone() as Trigger;
                        }
 
                        if (newTrigger.ChangeDeviceNameInCondition(oldDevName, newDevName))
                            changed = true;

                        if (newTrigger.ChangeDeviceNameInTags(oldDevName, newDevName))
                            changed = true;

                        if (newTrigger.ChangeDeviceNameInTagGroup(oldDevName, newDevName))
                            changed = true;

                        if (changed && !newTriggers.ContainsKey(newTrigger.Path))
                        {
                            newTriggers.Add(newTrigger.Path, newTrigger);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// the entire database for any Endpoints which references the device.
        /// </summary>
        /// <param name="oldDevName">The old device name</param>
        /// <param name="newDevName">The new device name</param>
        /// <param name="newEndpoints">The list of Endpoints we will create from the Endpoint copies we made that needed changing</param>
        public void CheckForDeviceChangeInEndpoints(string oldDevName, string newDevName,
            out Dictionary<string, Endpoint> newEndpoints)
        {
            newEndpoints = new Dictionary<string, Endpoint>();
            foreach (Project project in Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    foreach (var oldEndpoint in adapter.Endpoints)
                    {
                        // As with maps, the rename is tried on a clone, and only changed clones
                        // are kept.
                        Endpoint newEndpoint = oldEndpoint.Clone() as Endpoint;
                        if (newEndpoint.ChangeDeviceNameInTags(oldDevName, newDevName))
                        {
                            newEndpoints.Add(newEndpoint.Path, newEndpoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Since we can't rename the device, we must rename any reference to the device. This method looks through
        /// the entire database for any control status configurations which references the device.
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">If the device is used, list where it is used.</param>
        public bool CheckForDeviceUsedInControlStatus(string devName, List<string> usedByList)
        {
            bool retVal = false;

            // Device has changed, check anywhere the config has a device.
            if (ControlStatus != null)
            {
                // Use is reported only when the control method is TAG. The location is added to
                // the list once, even if both paths match.
                if (ControlStatus.Method == SELLELIN.valreNo.EditModel.ControlStatus.ControlMethod.TAG)
                {
                    if (!String.IsNullOrEmpty(ControlStatus.ControlTagPath) &&
                     Util.PathContainsDeviceName(devName, ControlStatus.ControlTagPath))
                    {
                        retVal = true;
                    }
                    if (!String.IsNullOrEmpty(ControlStatus.StatusTagPath) &&
                     Util.PathContainsDeviceName(devName, ControlStatus.StatusTagPath))
                    {
                        retVal = true;
                    }
                }
            }
            if (retVal)
            {
                usedByList.Add("Supervisory Controller settings");
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in the Time Settings
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere in the Time settings</returns>
        public bool CheckForDeviceUsedInTimeSync(string devName, List<string> usedByList)
        {
            bool retVal = false;

            // Device has changed, check anywhere the config has a device.
            foreach (SyncSource source in TimeSyncSettings.Sources)
            {
                if (devName == source.DevPath)
                {
                    retVal = true;
                    usedByList.Add("Time Source");
                    // The loop stops after the first match, so each list adds at most one entry.
                    break;
                }
            }

            foreach (SyncDest dest in TimeSyncSettings.Dests)
            {
                if (devName == dest.DevPath)
                {
                    retVal = true;
                    usedByList.Add("Time Destination");
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in the project status
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere in a project status</returns>
        public bool CheckForDeviceUsedInProjectStatus(string devName, List<string> usedByList)
        {
            bool retVal = false;

            // Device has changed, check anywhere the config has a device.
            foreach (Project project in projects)
            {
                if (!String.IsNullOrEmpty(project.StatusTagPath) &&
                Util.PathContainsDeviceName(devName, project.StatusTagPath))
                {
                    usedByList.Add("Project Status: " + project.Name);
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in any Database Map
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere</returns>
        public bool CheckForDeviceUsedInMaps(string devName, List<string> usedByList)
        {
            bool retVal = false;

            foreach (Project project in projects)
            {
                foreach (Map map in project.Maps)
                {
                    if (map.CheckForDeviceUsed(devName))
                    {
                        usedByList.Add("Map: " + map.Path);
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in any Message Path
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere</returns>
        public bool CheckForDeviceUsedInMessagePaths(string devName, List<string> usedByList)
        {
            bool retVal = false;

            foreach (Project project in projects)
            {
                foreach (MessagePath path in project.MessagePaths)
                {
                    // Only SQL select and update paths whose where-map takes its source from
                    // "\Automation" are checked for device use.
                    if (path.Type == MessagePathType.SQLSelect || path.Type == MessagePathType.SQLUpdate)
                    {
                        if (path.WhereMap != null && path.WhereMap.SrcSchemaPath == "\\Automation")
                        {
                            if (path.WhereMap.CheckForDeviceUsed(devName))
                            {
                                usedByList.Add("Message Path: " + path.Path);
                                retVal = true;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in any Trigger
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere</returns>
        public bool CheckForDeviceUsedInTriggers(string devName, List<string> usedByList)
        {
            bool retVal = false;
            foreach (Project project in Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    foreach (var trigger in adapter.Triggers)
                    {
                        if (trigger.CheckForDeviceUsed(devName))
                        {
                            usedByList.Add("Trigger: " + trigger.Path);
                            retVal = true;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Determines if a device is used in any Endpoint
        /// </summary>
        /// <param name="devName">The device name</param>
        /// <param name="usedByList">The list of places the device is used. Strings indicate the location.</param>
        /// <returns>true if the device is used anywhere</returns>
        public bool CheckForDeviceUsedInEndpoints(string devName, List<string> usedByList)
        {
            bool retVal = false;
            foreach (Project project in Projects)
            {
                foreach (Adapter adapter in project.Adapters)
                {
                    foreach (var endpoint in adapter.Endpoints)
                    {
                        if (endpoint.CheckForDeviceUsed(devName))
                        {
                            retVal = true;
                            usedByList.Add("Endpoint: " + endpoint.Path);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sets on IsActive flag in all projects except the one with the same name as that passed in
        /// </summary>
        /// <param name="projectName">The name of the project which should be set to active.</param>
        public void SetActiveProject(String projectName)
        {
            foreach (Project project in Projects)
            {
                // The project with a matching name becomes active and every other project becomes
                // inactive. If no name matches, all of them end up inactive.
                project.IsActive = project.Name == projectName;
            }
        }

        #endregion

        #region Post-command utilities
        /// <summary>
        /// This does a complete search through the config to find and references to the matching tagInst. Both actual references and potential references (trigger conditions) are checked.
        /// If makeList is true, then the referring ConfigObjects (maps, triggers, endpoints, statuses, which use the tag) are returned in the object list. This function returns
        /// true if any references to the tag are found.
        /// </summary>
        public bool SearchForTag(TagInst tag, List<ConfigObject> objectList, bool makeList, bool checkChange)
        {
            bool retVal = false;
            foreach (Project project in Projects)
            {
                // Results from projects are OR-ed together. When no list is wanted, the search
                // stops at the first project that reports a use.
                retVal |= project.FindTagUses(tag, objectList, makeList, checkChange, this);
                if (retVal && !makeList)
                    return retVal;
            }
            return retVal;
        }

        public void FindStructReferences(ObsConfigObjCollection<StructDef> structList, 
            ObsConfigObjCollection<TagInst> tagList, Dictionary<string, TagInst> structRefTags, string structName)
        {
            // Find structs which reference the struct name structName.
            foreach (StructDef curStruct in structList)
            {
                // Structs are followed transitively. If B contains an A member and C contains a B
                // member, a search for A also collects tags typed B and C. Each struct recurses at
                // most once per match, because the member loop breaks after the first hit.
                foreach (StructMbr curStructMem in curStruct.StructMbrs)
                {
                    if (curStructMem.Type.StructName == structName)
                    {
                        // Other structures ref this structure, go search for all structures that refer to the parent structure!
                        FindStructReferences(structList, tagList, structRefTags, curStruct.Name);

                        // We found at least one struct member that references structName, so we don't need to keep checking the rest of that structures of
                        // members.
                        break;
                    }
                }
            }

            // Find tags which reference the struct name structName.
            foreach (TagInst curTag in tagList)
            {
                // Look for exact name match for struct name
                if (curTag.Type.StructName == structName)
                {
                    structRefTags[curTag.Path] = curTag;
                }
            }
        }

        public string GetDevInstFromTagPathIgnoreError(string tagPath, out DevInst dev)
        {
            try
            {
                return GetDevInstFromTagPath(tagPath, out dev);
            }
            catch (Exception)
            {
                dev = null;
                return "";
            }
        }

        public string GetDevInstFromTagPath(string tagPath, out DevInst dev)
        {
            if (String.IsNullOrEmpty(tagPath))
                throw new ValidationException("Tag name is null.");

            // Turn a full tag path into a {dev} \ {tag} combination
            // RTU300 \ WORD_1 into RTU300\WORD_1: dev1\\b\tag ==> dev1\tag 

            string tag;
            string path;
            // A leading backslash marks a driver-rooted tag path. The last segment is the tag, and
            // everything before it is the device path. "\CLXEIP\Dev1\Tag1" resolves device
            // "\CLXEIP\Dev1" with tag "Tag1". A path without the leading backslash must be exactly
            // "Dev\Tag".
            if (tagPath[0] == '\\' )
            { // Global Tags are specified with a leading backslash ...
                int idx = tagPath.LastIndexOf('\\');
                path = tagPath.Substring(0, idx);
                // This is a direct cast, so a path that resolves to something other than a DevInst
                // throws here. GetDevInstFromTagPathIgnoreError turns any such exception into an
                // empty tag and a null device.
                dev = (DevInst)ResolvePath(path);
                tag = tagPath.Substring(idx + 1);
            }
            else
            {

                string[] parts = tagPath.Split(new char[] { '\\' });
                if (parts.Length != 2)
                    throw new ValidationException("Invalid path: The tag " + tagPath + " is missing a device path!");

                path = parts[0];
                dev = ResolvePath(path) as DevInst;
                tag = parts[1];
            }

            if (dev == null)
                throw new ValidationException("Device not found: '" + path + "'!");

            return tag;

        }

        /// <summary>
        /// This does a complete search through the config to find references to the matching tagInst. Qualification: tag must be used as an "Output" by a Data Map, or a Read message path.
        /// </summary>
        public bool SearchForTagUsedAsOutput(TagInst tag, List<ConfigObject> objectList)
        {
            bool retVal = false;

            // Check the supervisory controller
            if (ControlStatus != null && !String.IsNullOrEmpty(ControlStatus.ControlTagPath) && tag.ShortPath == ControlStatus.ControlTagPath)
            {
                retVal = true;
                objectList.Add(ControlStatus);
            }

            foreach (Project project in Projects)
            {
                retVal |= project.searchMapsForTagUsedAsOutput(tag, objectList, this);

                retVal |= project.searchEndpointsForTagUsedAsOutput(tag, objectList, this);

                retVal |= project.searchTriggersForTagUsedAsOutput(tag, objectList, this);
            }

            return retVal;
        }
        /// <summary>
        /// Used to determine if a given projectID is already in use.
        /// </summary>
        /// <param name="refProjectName">The project whose own ID is not counted.</param>
        /// <param name="id">The ID to check.</param>
        /// <returns>true/false</returns>
        public bool CheckForProjectIDUsed(string refProjectName, int id)
        {
            foreach( Project project in Projects )
            {
                // The named project's own ID is ignored, so a project can keep its current ID.
                if (project.Name != refProjectName)
                {
                    if (project.Id == id)
                        return true;
                }
            }

            return false;
        }

        public int FindUnusedProjectID()
        {
            int id = 1; // Start with ID #1
            bool found;
            // The scan restarts from the first project each time the candidate is taken. The
            // result is the smallest positive ID no project holds. For IDs 1, 2 and 4, candidate 1
            // and then 2 collide, and 3 is returned. With no projects it returns 1. The cost grows
            // with the square of the project count.
            do
            {
                found = true;
                foreach (Project proj in projects)
                {
                    if (proj.Id == id)
                    {
                        ++id;
                        found = false;
                        break;
                    }
                }
            } while (!found);
            
            return id;
        }
        #endregion

        #region IVisitable Members

        /// <summary>
        /// Initiate visiting of the Config, drvInsts, and projects.
        /// </summary>
        /// <param name="visitor"></param>
        public void accept(Visitor visitor)
        {
            // Visiting order is the config's pre-visit, then each driver instance, then each
            // project, then the post-visit.
            visitor.preVisit(this);

            foreach (DrvInst drvInst in drvInsts)
            {
                drvInst.accept(visitor);
            }
            foreach (Project project in projects)
            {
                project.accept(visitor);
            }

            visitor.postVisit(this);
        }

        #endregion

        /// <summary>
        /// BaseType values are converted by name through the tables above and not by number.
        /// </summary>
        public enum BaseType
        {
            BOOL,
            INT8,
            INT16,
            INT32,
            INT64,
            UINT8,
            UINT16,
            UINT32,
            UINT64,
            FLOAT32,
            FLOAT64,
            CHAR,
            WCHAR,
            STRING,
            WSTRING,
            INCOMPATIBLE_TYPE,
            STRUCT,
            XML,
            DATETIME,
            BLOB,
            XMLFRAGMENT,
            DECIMAL,
            REFCURSOR,
            BIT,
            JSON,
            ANY_NUM,
            RAW,
            HEX,
            INT1
        }

        /// <summary>
        /// ModuleInfo.moduleType codes the drivers give their modules: the Logix family codes
        /// (CLXBPDevInst.EModuleFamily) for EtherNet/IP, the Modbus bridge/node codes, GE TCP.
        /// </summary>
        public enum EnumHWType
        {
            GETCP = 1,
            PLC5 = 0x3,
            SLC500 = 0x4,
            CommPkCLP = 0x9,
            FLEXLOGIX = 0xA,
            MICROLOGIX = 0xC,
            MICROLOGIX_1400 = 0xD,
            EIP_CLP_BRIDGE = 0x81,
            MBM = 170,
            NODE = 171
        }
    }

}
