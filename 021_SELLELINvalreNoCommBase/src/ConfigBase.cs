/*
 * Holds the state that every configuration object shares: driver instances, name lookups for
 * devices and tags, FTP and SMTP profiles, time settings, log settings, locks and an undo history.
 * It reads itself from XML and writes itself back in a matching element order. After loading,
 * ResolveReferences rebuilds the global lookups that ResolvePath and the device-name checks read.
 * Edits go through ExecuteCommand, UndoCommand and RedoCommand, which compare a command's version
 * with the current one and keep the bumped counter only on success. Static tables translate type
 * names to BaseType and some BaseType values to device data types.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
	/// <summary>
	/// This is the base class for the configuration objects.
	/// </summary>
	public abstract class ConfigBase
	{
		/// <summary>
		/// BIT has no entry in the name table and no case in BaseTypeToString, so these helpers can
		/// neither parse it from a string nor write it as one.
		/// </summary>
		public enum BaseType { BOOL, INT8, INT16, INT32, INT64, UINT8, UINT16, UINT32, UINT64, FLOAT32, FLOAT64, CHAR, WCHAR, STRING, WSTRING, INCOMPATIBLE_TYPE, STRUCT, XML, DATETIME, BLOB, XMLFRAGMENT, DECIMAL, REFCURSOR, ANY_NUM, BIT };
		/// <summary>
		/// Values run Halted = 1, Suspended = 2, Running = 3.
		/// </summary>
		public enum Mode { Halted = 1, Suspended, Running };

		/// <summary>
		/// Keyed by upper-case names; StringToBaseType upper-cases its input before the lookup,
		/// which makes parsing case-insensitive.
		/// </summary>
		private static Dictionary<string, BaseType> stringToBaseType;
		/// <summary>
		/// Only the integer, float, CHAR, STRING and DECIMAL types have entries; BaseTypeToDataType
		/// throws for any other key.
		/// </summary>
		private static Dictionary<BaseType, SELLELIN.valreNo.CommBase.DeviceModel.DataType> baseTypeToDataType;
        
        /// <summary>
        /// Runs once before the class is first used. It fixes the file paths through
        /// CBUtil.MakePath, gets the shared SystemLog logger and fills both lookup tables, so every
        /// static helper can rely on them.
        /// </summary>
        static ConfigBase()
        {
            LOG_DIRECTORY = CBUtil.MakePath("logs");
            FACTORY_BACKUP_PATH = CBUtil.MakePath( "FactoryBackup.dat" );
            RESTORING_FILE_PATH = CBUtil.MakePath( "restoring.dat" );
            systemLog = log4net.LogManager.GetLogger( "SystemLog" );
			CHECKSUM_KEY_PATH = CBUtil.MakePath( "checksum.dat" );

			stringToBaseType = new Dictionary<string, BaseType>();

			stringToBaseType["STRUCT"] = BaseType.STRUCT;
			stringToBaseType["BOOL"] = BaseType.BOOL;
			stringToBaseType["INT8"] = BaseType.INT8;
			stringToBaseType["INT16"] = BaseType.INT16;
			stringToBaseType["INT32"] = BaseType.INT32;
			stringToBaseType["INT64"] = BaseType.INT64;
			stringToBaseType["UINT8"] = BaseType.UINT8;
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
			stringToBaseType["DECIMAL"] = BaseType.DECIMAL;
			stringToBaseType["REFCURSOR"] = BaseType.REFCURSOR;

			baseTypeToDataType = new Dictionary<BaseType, SELLELIN.valreNo.CommBase.DeviceModel.DataType>();

			baseTypeToDataType[BaseType.CHAR] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.CHAR;
			baseTypeToDataType[BaseType.INT8] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.INT8;
			baseTypeToDataType[BaseType.INT16] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.INT16;
			baseTypeToDataType[BaseType.INT32] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.INT32;
			baseTypeToDataType[BaseType.INT64] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.INT64;
			baseTypeToDataType[BaseType.UINT8] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.UINT8;
			baseTypeToDataType[BaseType.UINT16] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.UINT16;
			baseTypeToDataType[BaseType.UINT32] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.UINT32;
			baseTypeToDataType[BaseType.UINT64] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.UINT64;
			baseTypeToDataType[BaseType.FLOAT32] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.FLOAT32;
			baseTypeToDataType[BaseType.FLOAT64] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.FLOAT64;
			baseTypeToDataType[BaseType.STRING] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.STRING;
			baseTypeToDataType[BaseType.DECIMAL] = SELLELIN.valreNo.CommBase.DeviceModel.DataType.DECIMAL;
        }

        /// <summary>
        /// A null type throws from ToUpper, and an unknown name throws ConfigException quoting the
        /// original text; for example, "int32" resolves to INT32 while "BIT" is rejected.
        /// </summary>
        public static BaseType StringToBaseType( string type )
        {
            BaseType btype;

            if( !stringToBaseType.TryGetValue( type.ToUpper(), out btype ) )
            {
                throw new ConfigException( "Unrecognized type: " + type );
            }

            return btype;
        }

        /// <summary>
        /// Uses the dictionary indexer, so any type outside the 13 mapped ones, such as BOOL or
        /// STRUCT, throws KeyNotFoundException rather than returning a default.
        /// </summary>
        public static SELLELIN.valreNo.CommBase.DeviceModel.DataType BaseTypeToDataType( BaseType type )
        {
            return baseTypeToDataType[type];
        }

        /// <summary>
        /// Inverse of the name table for the 24 named types; BIT, or any value outside the enum,
        /// reaches the default branch and throws.
        /// </summary>
        public static string BaseTypeToString(BaseType type)
        {
            switch( type )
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
				case BaseType.DECIMAL: return "DECIMAL";
				case BaseType.REFCURSOR: return "REFCURSOR";
                default: throw new Exception("Unknown type");
            }
        }

        public static readonly string LOG_DIRECTORY;
        public static readonly string FACTORY_BACKUP_PATH;
        public static readonly string RESTORING_FILE_PATH;
        /// <summary>
        /// Holds the undo and redo history that ExecuteCommand, UndoCommand and RedoCommand drive,
        /// kept separately for each instance.
        /// </summary>
        private UndoController undoController = new UndoController();

        /// <summary>
        /// Both start at Halted for every new instance.
        /// </summary>
        public Mode StartupState = Mode.Halted;
        public Mode State = Mode.Halted;

		protected static readonly log4net.ILog systemLog;
		protected string name;
		protected string configId;
		/// <summary>
		/// Compared with each undoable command's version and raised by one for each successful
		/// edit, undo or redo; it is stored in the _ConfigVersion attribute.
		/// </summary>
		protected int configVersion;

		public static readonly string CHECKSUM_KEY_PATH;
        
        private LockManager lockManager = new LockManager();

        public LockManager LockManager
        {
            get { return lockManager; }
        }

        private readonly UIAutomationConfig automationConfig = new UIAutomationConfig();

        public UIAutomationConfig AutomationConfig
        {
            get { return automationConfig; }
        }

		private ObsConfigObjCollection<SELLELIN.valreNo.CommBase.DeviceModel.DrvInst> drvInsts = new ObsConfigObjCollection<SELLELIN.valreNo.CommBase.DeviceModel.DrvInst>();

        public ObsConfigObjCollection<SELLELIN.valreNo.CommBase.DeviceModel.DrvInst> DrvInsts
        {
            get { return drvInsts; }
        }
        
        /// <summary>
        /// Name-to-device lookup that ResolveReferences empties and that ResolvePath and
        /// CheckForDevNameUsed read; ResolvePath looks up the first path segment here.
        /// </summary>
        private Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.DevInst> globalDevs = new Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.DevInst>();

        public Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.DevInst> GlobalDevs
        {
            get { return globalDevs; }
        }

		/// <summary>
		/// Name-to-tag lookup that ResolveReferences empties; ResolvePath returns a match here only
		/// when no global device has the same name.
		/// </summary>
		private Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.TagInst> globalTags = new Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.TagInst>();

		public Dictionary<string, SELLELIN.valreNo.CommBase.DeviceModel.TagInst> GlobalTags
		{
			get { return globalTags; }
		}

		public TimeSyncSettings TimeSyncSettings;

		private ObsConfigObjCollection<SMTPProfile> smtpProfiles = new ObsConfigObjCollection<SMTPProfile>();
		private ObsConfigObjCollection<FTPProfile> ftpProfiles = new ObsConfigObjCollection<FTPProfile>();
		public GeneralInfo GeneralInfo;

		/// <summary>
		/// Creates a default config object
		/// </summary>
		public ConfigBase()
        {
			// Only time settings are created here; GeneralInfo stays null, and Export then skips
			// it.
			TimeSyncSettings = new TimeSyncSettings();
		}


        /// <summary>
        /// Reads a serialized config object from an XML element created by the Export method
        /// </summary>
        /// <param name="elem">The element in the document to be parsed</param>
		public ConfigBase( IXmlElement elem, SELLELIN.valreNo.CommBase.DeviceModel.IDeviceConfigObjectFactory configObjectFactory)
        {
			// Parsed with the invariant culture, the same culture Export uses to write it.
			configVersion = int.Parse(elem.GetAttribute("_ConfigVersion"), CultureInfo.InvariantCulture);

			IXmlElement generalInfoNode = (IXmlElement)elem.SelectSingleNode("GeneralInfo");
			if (generalInfoNode != null)
			{
				GeneralInfo = new GeneralInfo(generalInfoNode);
			}

			// The factory builds drivers in document order; the loop below then adds any driver
			// that GetDrivers names but the file lacks.
			IXmlNodeList drvInstByLibrary = elem.SelectNodes("DrvInst");
			foreach (IXmlElement drvInstByLibraryNode in drvInstByLibrary)
			{
				SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drv = configObjectFactory.CreateDrvInst(drvInstByLibraryNode);

				DrvInsts.Add(drv);
			}

			foreach( string drvName in GetDrivers() )
			{
				if( !drvInsts.Contains(drvName) )
				{
					// Placeholder drivers get version "0.00", so every name GetDrivers reports
					// exists after loading even when the file has no element for it.
					drvInsts.Add(new SELLELIN.valreNo.CommBase.DeviceModel.DrvInst(drvName, "0.00" ));
				}
			}
			
            //Time synch node is optional. 
            IXmlElement synchSettingsNode = (IXmlElement)elem.SelectSingleNode("TimeSynch");
            // Without a TimeSynch element the default settings are used, so TimeSyncSettings is
            // never null after this constructor.
            if (synchSettingsNode != null) {
                TimeSyncSettings = new TimeSyncSettings(synchSettingsNode);
            } else {
                TimeSyncSettings = new TimeSyncSettings();
            }

            IXmlNodeList ftpList = elem.SelectNodes("FTPProfiles/FTPProfile");
			foreach (IXmlElement ftpElem in ftpList)
			{
				FTPProfile ftpProf = new FTPProfile(ftpElem);
				// Added through AddFTPProfile, so the list ends up sorted by name whatever the
				// element order in the file.
				AddFTPProfile(ftpProf);
			}

			IXmlNodeList smtpList = elem.SelectNodes("SMTPProfiles/SMTPProfile");
			foreach (IXmlElement smtpElem in smtpList)
			{
				SMTPProfile smtpProf = new SMTPProfile(smtpElem);
				// Sorted insertion as for FTP profiles.
				AddSMTPProfile(smtpProf);
			}
		}

		public abstract IXmlElement Export(IXmlDocument doc);

		/// <summary>
		/// Loads the .xsd named by an XML-typed tag; with a sub path the schema must declare that
		/// element or type. On failure retVal turns false and reasonInvalid says why.
		/// </summary>
		public virtual object ResolveXMLSchema(string schemaPath, string subPath, ref bool retVal, ref string reasonInvalid)
		{
			try
			{
				System.Xml.Schema.XmlSchemaSet schemas = new System.Xml.Schema.XmlSchemaSet();
				// The schema path goes through CBUtil.MakePath like the other config files; errors
				// from loading or compiling fall to the catch below.
				schemas.Add(null, CBUtil.MakePath(schemaPath));
				schemas.Compile();
				if (!String.IsNullOrEmpty(subPath))
				{
					// Matches the name against both global elements and global types, so a sub
					// path naming either one is accepted; the loops do not stop at the first
					// match.
					bool found = false;
					foreach (System.Xml.Schema.XmlSchemaElement e in schemas.GlobalElements.Values)
						found |= e.Name == subPath;
					foreach (System.Xml.Schema.XmlSchemaType t in schemas.GlobalTypes.Values)
						found |= t.Name == subPath;
					if (!found)
					{
						// retVal is only ever set to false in this method, so a caller must start
						// it at true to tell success from failure.
						retVal = false;
						reasonInvalid = "Couldn't resolve " + subPath + " in XML schema " + schemaPath;
						return null;
					}
				}
				// Returns the compiled set, typed as object.
				return schemas;
			}
			catch (Exception ex)
			{
				retVal = false;
				reasonInvalid = "Couldn't resolve XML schema " + schemaPath + ": " + ex.Message;
				return null;
			}
		}

		/// <summary>
		/// The base list is empty; the XML constructor adds any name an override returns as a
		/// placeholder driver when it is missing.
		/// </summary>
		public virtual string[] GetDrivers()
		{
			return new String[0];
		}
		/// <summary>
		/// Writes the configuration object to an existing XML document. This method is used to write the
		/// configuration to the project file where the body has already been instantiated.
		/// </summary>
		/// <param name="doc">The XmlDocument to write to</param>
		/// <param name="root">The XmlElement to serve as the root of the configuration</param>
		public void Export(IXmlDocument doc, IXmlElement root)
		{
			// Writes in the order the XML constructor reads: version attribute, GeneralInfo,
			// drivers with their children, time settings, then FTP and SMTP profiles.
			root.SetAttribute( "_ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));

			if (GeneralInfo != null)
			{
				root.AppendChild(GeneralInfo.Export(doc));
			}

			foreach (SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drvInst in drvInsts)
			{
				root.AppendChild(drvInst.ExportWithChildren(doc));
			}

			if (TimeSyncSettings != null)
			{
				root.AppendChild(TimeSyncSettings.Export(doc));
			}	
		
            // The wrapper elements are written even when empty and match the
            // FTPProfiles/FTPProfile and SMTPProfiles/SMTPProfile paths the constructor selects.
            IXmlElement ftpNode = doc.CreateElement("FTPProfiles");
			foreach( FTPProfile ftpProf in FTPProfiles )
            {
                ftpNode.AppendChild(ftpProf.Export(doc));
            }
			root.AppendChild(ftpNode);

			IXmlElement smtpNode = doc.CreateElement("SMTPProfiles");
			foreach (SMTPProfile smtpProf in SMTPProfiles)
			{
				smtpNode.AppendChild(smtpProf.Export(doc));
			}
			root.AppendChild(smtpNode);
        }

        public virtual void Clear()
        {
            // Removes only the drivers; profiles, global lookups, settings and the version stay as
            // they are.
            drvInsts.Clear();
        }

		/// <summary>
		/// The name of the system
		/// </summary>
		public string Name
        {
            get {return name; }
            set {name = value; }
        }

		/// <summary>
		/// A unique identifier for the configuration
		/// </summary>
		public string ConfigId
        {
            get { return configId; }
            set { configId = value; }
        }

        /// <summary>
        /// A version counter for the configuration that increments on every
        /// modification so for any ConfigId a particular version is guaranteed
        /// to refer to the same configuration.
        /// </summary>
        public int ConfigVersion
        {
            get { return configVersion; }
            set { configVersion = value; }
        }

	    public CommandResponse ExecuteCommand(string username, Command cmd)
        {
            // Only undoable commands are version-checked and recorded in the history; any other
            // command runs directly and leaves the version alone.
            UndoableCommand undoableCmd = cmd as UndoableCommand;

            if( undoableCmd != null )
            {
                if( configVersion != undoableCmd.ConfigVersion )
                {
                    return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);
                }

                // Bumped before the undo controller runs and rolled back unless the result is
                // Success. With version 5, a command carrying 5 leaves 6 on success and 5 on
                // failure, while a command carrying 4 gets VersionMismatch and changes nothing.
                configVersion++;

                CommandResponse cr = undoController.ExecuteCommand( username, this, undoableCmd );

                if( cr.Status != CommandResponse.CommandStatus.Success )
                {
                    configVersion--;
                }

                return cr;
            }

            return cmd.Execute( username, this );
        }

		/// <summary>
		/// Check that the user has permissions to undo
		/// </summary>
		/// <param name="username">The user to check permissions for</param>
		/// <param name="provider">The security provider</param>
	    public bool CheckUndoPermissions( string username, ISecurityProvider provider )
	    {
		    return undoController.CheckUndoPermissions(username, provider, this);
	    }

	    public CommandResponse UndoCommand(string username, UndoCommand cmd)
        {
            // Same protocol as ExecuteCommand: the undo must carry the current version, and the
            // counter stays raised only if the undo succeeds.
            if( configVersion != cmd.ConfigVersion )
            {
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);
            }

            configVersion++;

            CommandResponse cr = undoController.UndoCommand( username, this, cmd );

            if( cr.Status != CommandResponse.CommandStatus.Success )
            {
                configVersion--;
            }

            return cr;
        }

		/// <summary>
		/// Check that the user has permissions to redo.
		/// </summary>
		/// <param name="username">The user to check permissions for</param>
		/// <param name="provider">The security provider</param>
	    public bool CheckRedoPermissions( string username, ISecurityProvider provider )
	    {
		    return undoController.CheckRedoPermissions(username, provider, this);
		}
		

		public CommandResponse RedoCommand(string username, RedoCommand cmd)
        {
            // Same check, bump and rollback as for undo, so every applied change, whether new,
            // undone or redone, raises the version by exactly one.
            if( configVersion != cmd.ConfigVersion )
            {
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.VersionMismatch);
            }

            configVersion++;

            CommandResponse cr = undoController.RedoCommand( username, this, cmd );

            if( cr.Status != CommandResponse.CommandStatus.Success )
            {
                configVersion--;
            }

            return cr;
        }

		public virtual CommandResponse PrepareForEditCommand(string username, EditCommand cmd, IEnumerable<Lock> locks, Set<StopEntry>  stopEntries, Set<ClearEntry>  clearEntries)
		{
			IList<LockConflict> conflicts;
			// The base check only claims locks: a conflict returns LockFailedResponse carrying the
			// conflicts, and otherwise the result is Success with the same command id.
			if (!LockManager.ClaimLocks(username, locks, out conflicts))
			{
				return new LockFailedResponse(cmd.CmdId, conflicts);
			}
            return new CommandResponse( cmd.CmdId, CommandResponse.CommandStatus.Success );
        }

		/// <summary>
		/// List of SMTP profile configured for this system
		/// </summary>
		public ObsConfigObjCollection<SMTPProfile> SMTPProfiles
        {
            get { return smtpProfiles; }
        }

		/// <summary>
		/// List of FTP profile configured for this system
		/// </summary>
		public ObsConfigObjCollection<FTPProfile> FTPProfiles
        {
            get { return ftpProfiles; }
        }

		/// <summary>
		/// The log configuration for the system log
		/// </summary>
		public LogSettingsBase SystemLogSettings { get; set; }

		/// <summary>
		/// The log configuration for the audit log
		/// </summary>
		public LogSettingsBase AuditLogSettings { get; set; }

        public abstract bool CanApplySystemChange();

	    public bool CheckForDevNameUsed( string name )
        {
            // Exact, case-sensitive key lookup in the global device table that ResolveReferences
            // rebuilds.
            return globalDevs.ContainsKey( name );

        }

        /// <summary>
        /// This method is used to check if the device's name is unique.
        /// </summary>
        public bool IsDeviceNameUnique(string name)
        {
            // Delegates to AutomationConfig rather than the global device table that
            // CheckForDevNameUsed reads.
            return this.AutomationConfig.IsDeviceNameUnique(name);
        }

        public void AddFTPProfile(FTPProfile ftpProfile)
        {
            int i = 0;
            bool inserted = false;
            // Keeps the list ordered: the new profile goes before the first existing one that
            // CompareNumericStrings ranks equal to it or above it, and otherwise at the end. If
            // the new name ranks after entry 0 but not after entry 1, it lands at index 1; an
            // equal name goes before its twin.
            while (!inserted && i < FTPProfiles.Count)
            {
                if( StringUtility.CompareNumericStrings( ftpProfile.Name, FTPProfiles[i].Name, true ) <= 0 )
                {
                    inserted = true;
                    FTPProfiles.Insert(i, ftpProfile);
                }

                i++;
            }

            if (!inserted)
            {
                FTPProfiles.Add(ftpProfile);
            }
        }

        public void AddSMTPProfile(SMTPProfile smtpProfile)
        {
            int i = 0;
            bool inserted = false;
            // Same ordered insertion as AddFTPProfile.
            while (!inserted && i < SMTPProfiles.Count)
            {
				if (StringUtility.CompareNumericStrings(smtpProfile.Name, SMTPProfiles[i].Name, true) <= 0)
                {
                    inserted = true;
                    SMTPProfiles.Insert(i, smtpProfile);
                }
				i++;
            }

            if (!inserted)
            {
                SMTPProfiles.Add(smtpProfile);
            }
        }

        public virtual bool SMTPProfileInUse(string profileName, List<string> usedByList)
        {
            bool usedBySysLog = false;

            // Both log settings are asked even when the system log already reports use, so each
            // can add its own entry to usedByList; the result is true if either one reports use.
            if( SystemLogSettings != null && SystemLogSettings.SMTPProfileInUse(profileName, usedByList, "the system log"))
                usedBySysLog = true;

            if( AuditLogSettings != null && AuditLogSettings.SMTPProfileInUse(profileName, usedByList, "the audit log"))
                usedBySysLog = true;
            
            return usedBySysLog;
        }

        public virtual bool FTPProfileInUse(string profileName, List<string> usedByList)
        {
            bool usedBySysLog = false;

            // The same two checks as for SMTP, with the FTP profile name.
            if( SystemLogSettings != null && SystemLogSettings.FTPProfileInUse(profileName, usedByList, "the system log"))
                usedBySysLog = true;

            if( AuditLogSettings != null && AuditLogSettings.FTPProfileInUse(profileName, usedByList, "the audit log"))
                usedBySysLog = true;

            return usedBySysLog;
        }

        public SELLELIN.valreNo.CommBase.HWModel.SerialPorts SerialPorts
        {
            get
            {
                // Recomputed on every read: returns the first HWPorts entry that is a SerialPorts
                // collection, or null if there is none.
                foreach (SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drvInst in this.AutomationConfig.HWPorts)
                {
                    if (drvInst is SELLELIN.valreNo.CommBase.HWModel.SerialPorts)
                        return (drvInst as SELLELIN.valreNo.CommBase.HWModel.SerialPorts);
                }
                return null;
            }
        }

        /// <summary>
        /// This method is used after adding/updating serial port to Virtual Port Mapping.
        /// this is the basic support for multi-ports.
        /// </summary>
        public void InsertSerialPort(SELLELIN.valreNo.CommBase.DeviceModel.DevInst devInst)
        {
            // Only SerialPort devices are handled; any other device is ignored.
            SELLELIN.valreNo.CommBase.HWModel.SerialPort serialPort = devInst as SELLELIN.valreNo.CommBase.HWModel.SerialPort;
            if (serialPort != null)
            {
                // A port number above nPorts has no fixed slot, so the port is flagged as a
                // hardware mismatch and appended after the slots.
                if (serialPort.Port > SELLELIN.valreNo.CommBase.HWModel.SerialPorts.nPorts)
                {
                    serialPort.bHWMismatch = true;
                    this.SerialPorts.DevInsts.Add(devInst);
                    return;
                }

                SELLELIN.valreNo.CommBase.HWModel.SerialPorts serialPorts = this.SerialPorts;
                // Ports map to 1-based slots, so Port 3 replaces DevInsts[2]; when the collection
                // is shorter than the port number, nothing is replaced.
                if (serialPorts != null && serialPorts.DevInsts.Count >= serialPort.Port)
                {
                    serialPorts.DevInsts[serialPort.Port - 1] = serialPort;
                }
            }
        }

        /// <summary>
        /// This method is used after a serial port is removed to Virtual Port Mapping.
        /// this is the basic support for multi-ports.
        /// </summary>
        public void RemoveSerialPort(string name)
        {
            SELLELIN.valreNo.CommBase.HWModel.SerialPort oldPort = null;
            SELLELIN.valreNo.CommBase.HWModel.SerialPorts serialPorts = this.SerialPorts;
            if (serialPorts == null) return;

            // Takes the first device whose name matches exactly; if that device is not a
            // SerialPort, oldPort stays null and nothing changes.
            foreach (SELLELIN.valreNo.CommBase.DeviceModel.DevInst devInst in serialPorts.DevInsts)
            {
                if (devInst.Name == name)
                {
                    oldPort = devInst as SELLELIN.valreNo.CommBase.HWModel.SerialPort;
                    break;
                }
            }

            if (oldPort != null && serialPorts != null)
            {
                // Ports above nPorts were appended by InsertSerialPort rather than placed in a
                // slot, so they are removed outright.
                if (oldPort.Port > SELLELIN.valreNo.CommBase.HWModel.SerialPorts.nPorts)
                {
                    serialPorts.DevInsts.Remove(oldPort);
                    return;
                }
                if (serialPorts.DevInsts.Count >= oldPort.Port)
                {
                    // In-range slots are never left empty: a fresh port named after its number,
                    // such as COM2 for Port 2 at index 1, takes the old port's place, so the slot
                    // count stays fixed.
                    SELLELIN.valreNo.CommBase.HWModel.SerialPort newPort = new SELLELIN.valreNo.CommBase.HWModel.SerialPort(serialPorts, "COM" + oldPort.Port);
                    newPort.Port = oldPort.Port;
                    serialPorts.DevInsts[oldPort.Port - 1] = newPort;
                }
            }
        }

        public virtual bool EntryWithState(StopEntry entry, bool isRunning)
        {
            // The base version returns false for every entry.
            return false;
        }

        /// <summary>
        /// The base version adds no entries.
        /// </summary>
        public virtual void GetTagDependencyStopEntries(SELLELIN.valreNo.CommBase.DeviceModel.TagInst tagInst, Set<StopEntry> entries)
        {
        }

        public virtual void ResolveReferences()
        {
            // Both lookups are emptied first, so each call starts with no global names before the
            // drivers resolve against this config.
            globalDevs.Clear();
			globalTags.Clear();
			
            foreach (SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drvInst in drvInsts)
            {
                drvInst.ResolveReferences(this);
            }

            // Log settings resolve after every driver, and only when they are present.
            if( SystemLogSettings != null )
            {
                SystemLogSettings.ResolveReferences( this );
            }

            if( AuditLogSettings != null )
            {
                AuditLogSettings.ResolveReferences( this );
            }
        }

        /// <summary>
        /// Resolve a path into a ConfigObject. For Tags, the path can be in the form sub-tag\tag\device\driver or
        /// tag\device or tag (global tags). For Devices, the path can have the form device\driver, device (global devices).
        /// </summary>
        /// <param name="path">The path to resolve</param>
        /// <returns>the resolved ConfigObject or null if the ConfigObject could not be found</returns>
        public ConfigObject ResolvePath(string path)
        {
            // Paths are split on backslashes; a leading backslash leaves the first segment empty,
            // which marks a path rooted at a driver.
            string [] pathAr = path.Split( '\\' );

            if( pathAr[0].Length == 0 )
            {
                // This is a path starting with \, so the drivers name
                // has been left off. Rebuild the path with the driver.
                SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drv;
                
                // The second segment names the driver: \Drv returns the driver itself, while
                // \Drv\Dev\Tag is passed whole to that driver.
                if( drvInsts.TryGetValue(pathAr[1], out drv) )
                {
                    // This is a special case that happens when the Taginst path refers to just the drvinst.
                    if (pathAr.Length == 2 || drv == null)
                        return drv;
                    else
                        return drv.ResolvePath( pathAr );
                }
            }
            else
            {
                SELLELIN.valreNo.CommBase.DeviceModel.DevInst dev;
                SELLELIN.valreNo.CommBase.DeviceModel.TagInst tagInst;

                // Otherwise the first segment is looked up as a global device before any global
                // tag; for Dev1\Tag1, Dev1 resolves the rest starting from index 1.
                if( globalDevs.TryGetValue( pathAr[0], out dev ) )
                {
                    if( pathAr.Length == 1 )
                    {
                        return dev;
                    }
                    else
                    {
                        return dev.ResolvePath(pathAr, 1);
                    }
                }
                else if( globalTags.TryGetValue( pathAr[0], out tagInst ) )
                {
                    // A global tag match returns the tag and ignores any later segments.
                    return tagInst;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolve a path into a physical ConfigObject. e.g.  drvName\NSNA
        /// </summary>
        /// <param name="path">The path to resolve</param>
        /// <returns>the resolved ConfigObject or null if the ConfigObject could not be found</returns>
        public ConfigObject ResolvePhysicalPath(string path)
        {
            string[] pathAr = path.Split('\\');
            SELLELIN.valreNo.CommBase.DeviceModel.DrvInst drv;

            // The second segment is always taken as the driver name and the first is not examined,
            // so \Drv1\Dev1 looks up Drv1 and hands the whole array to it.
            if (drvInsts.TryGetValue(pathAr[1], out drv))
            {
                // This is a special case that happens when the Taginst path refers to just the drvinst.
                if (pathAr.Length == 2 || drv == null)
                    return drv;
                else
                    return drv.ResolvePhysicalPath(pathAr);
            }
            return null;
        }

		public string getDevInstFromTagPath( string tagPath, out SELLELIN.valreNo.CommBase.DeviceModel.DevInst dev )
		{
			// Returns the tag name and sets dev through the out parameter; an empty input, a wrong
			// segment count or an unresolved device throws ValidationException.
			if( String.IsNullOrEmpty( tagPath ) )
			{
				throw new ValidationException("Tag name is null.");
			}

			string tagName;
			string devPath;

			if( tagPath[0] == '\\' )
			{
				// Split the path removing the tag name
				int idx = tagPath.LastIndexOf( '\\' );

				// Everything before the last backslash is the device path, so \Drv\Dev\Tag gives
				// device path \Drv\Dev and tag Tag. This direct cast throws if the path resolves
				// to something other than a device.
				devPath = tagPath.Substring( 0, idx );
				dev = (SELLELIN.valreNo.CommBase.DeviceModel.DevInst)ResolvePath( devPath );
				tagName = tagPath.Substring( idx + 1 );
			}
			else
			{
				// Split the path removing the tag name
				string [] parts = tagPath.Split( '\\' );

				// The short form must be exactly Dev\Tag; ResolvePath looks up the device half in
				// the global tables, and the as-cast gives null for a non-device match.
				if( parts.Length != 2 )
				{
					throw new ValidationException( "Invalid path: The tag " + tagPath + " is missing a device path!" );
				}

				devPath = parts[0];
				dev = ResolvePath(devPath) as SELLELIN.valreNo.CommBase.DeviceModel.DevInst;
				tagName = parts[1];
			}

			if( dev == null )
			{
				throw new ValidationException( "Device not found: '" + devPath + "'!" );
			}

			return tagName;
		}
	}
}
