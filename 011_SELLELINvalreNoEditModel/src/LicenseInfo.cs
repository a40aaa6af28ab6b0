/*
 * Holds one license (version, hardware identifiers, product code, expiry and a name-to-value
 * option table) and moves it between memory, XML and protected files. The XML constructor and
 * Export are a matched pair: Export writes each field as an attribute plus one Option child per
 * entry, and the constructor reads them back, filling defaults for attributes older licenses lack
 * and renaming legacy option names. Save signs the exported XML with the SELLELIN key and then
 * encrypts it with the module key. Load reverses this, decrypting with the module key before
 * checking the signature, so both directions need a private key. The option queries, Equals and
 * Clone work only on the in-memory fields.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml;

using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel {
	public class LicenseInfo : IXMLExportable, ICloneable
	{
		public const string RTLicense = "Runtime";
		public const string JavaLicense = "Java";
		
		/// <summary>
		/// Option names are the keys of Options and are written verbatim into each Option element's
		/// Name attribute, so changing one of these strings stops licenses saved under the old
		/// string from matching it.
		/// </summary>
		public const string MSSQLOption			= "MSSQL";
		public const string MySQLOption				= "MySQL";
		public const string PostgreSqlOption		= "PostgreSql";
		public const string iDB2Option				= "iDB2";
		public const string zDB2Option				= "zDB2";
		public const string DB2Option				= "DB2";
		public const string OracleOption			= "Oracle";
		//Java
		public const string JMSWASOption			= "JMS (WAS)";
		public const string JMSOWLOption			= "JMS (OWL)";
		public const string JMSAMQOption			= "JMS (AMQ)";
		public const string JMSXMSOption			= "JMS (XMS)";
		public const string JMSJBossOption			= "JMS (JBoss)";
		/// <summary>
		/// RestartRequired and UsesJava check the WAS, JBoss, the five JBoss RH names and GF 3.1.1
		/// among the JMS options; the OWL, AMQ and XMS names are checked by neither.
		/// </summary>
		public const string JMSJBossRH4_3_0_GA_CP02Option = "JMS (JBoss RH EAP 4.3.0.GA CP02)";
		public const string JMSJBossRH4_3_0_GA_CP04Option = "JMS (JBoss RH EAP 4.3.0.GA CP04)";
		public const string JMSJBossRH4_3_0_GA_CP08Option = "JMS (JBoss RH EAP 4.3.0.GA CP08)";
		public const string JMSJBossRH5_0_0_GAOption = "JMS (JBoss RH EAP 5.0.0.GA)";
		public const string JMSJBossRH5_1_0_GAOption = "JMS (JBoss RH EAP 5.1.0.GA)";
        public const string JMSGF3_1_1Option = "JMS (GF 3.1.1)";
		//WMQ-SSL/T
		public const string WMQOption				= "WMQ";
		//Non Java
		public const string MqttOption              = "MQTT";
		public const string TCPOption				= "TCP/IP";
		public const string SmtpOption				= "Email";
		public const string FtpOption				= "Ftp";
		public const string AccessOption			= "Access/Excel";
		public const string MSMQOption				= "MSMQ";
		public const string WebServicesOption		= "WebServices";
		public const string WebServiceClientOption  = "WebServiceClient";
		public const string RESTWebServiceClientOption="RESTWebServiceClient";
		public const string RESTClientOption="RESTClient";
		public const string RESTWebServiceOption="RESTWebService";
		public const string CouchDBOption			= "CouchDB";
		public const string MongoDBOption			= "MongoDB";
        //milestone
		public const string ControlLogixOption      = "ControlLogix";
		public const string NoControlLogixOption	= "NoControlLogix";
		// milestone module 6.4.3
		public const string TriggerGroup1			= "TriggerGroup1";
		public const string TriggerGroup2			= "TriggerGroup2";
		public const string TriggerGroup3			= "TriggerGroup3";
		
		public const int TriggerLimit1 = 8;
		public const int TriggerLimit2 = 16;
		
		//PLC Drivers
		public const string ControlLogixRackOption	= "Control Logix Rack";
		public const string EthernetIPOption		= "Ethernet IP";
		public const string ModbusTCPOption			= "Modbus TCP";
		public const string ModbusSerialOption		= "Modbus Serial";
		public const string SiemensS7Option			= "Siemens S7";
		public const string SiemensS7EnhOption		= "Siemens S7 Enhanced";
		public const string GETcpOption				= "GE TCP";

    /// <summary>
    /// Maps a driver option name to its driver value string; this table has seven pairs and is the
    /// only one of the three holding ControlLogixRackOption.
    /// </summary>
    public static Dictionary<string, string> YFDriverOptions = new Dictionary<string, string> {
      { ControlLogixRackOption, BackPlaneOptionValue },
			{ EthernetIPOption, EthernetIpOptionValue },
			{ ModbusSerialOption, MbmSerialOptionValue },
			{ ModbusTCPOption, MbmTcpOptionValue },
			{ SiemensS7Option, SiemensS7OptionValue },
			{ SiemensS7EnhOption, SiemensS7EnhOptionValue },
      { GETcpOption, GeTcpOptionValue }
    };

    /// <summary>
    /// Same pairs as YFDriverOptions minus the ControlLogix rack entry; YFIPCDriverOptions below
    /// holds the same six pairs.
    /// </summary>
    public static Dictionary<string, string> YF69DriverOptions = new Dictionary<string, string> {
			{ EthernetIPOption, EthernetIpOptionValue },
			{ ModbusSerialOption, MbmSerialOptionValue },
			{ ModbusTCPOption, MbmTcpOptionValue },
			{ SiemensS7Option, SiemensS7OptionValue },
			{ SiemensS7EnhOption, SiemensS7EnhOptionValue },
      { GETcpOption, GeTcpOptionValue }
    };

    public static Dictionary<string, string> YFIPCDriverOptions = new Dictionary<string, string>
		{
			{ EthernetIPOption, EthernetIpOptionValue },
			{ ModbusSerialOption, MbmSerialOptionValue },
			{ ModbusTCPOption, MbmTcpOptionValue },
			{ SiemensS7Option, SiemensS7OptionValue },
			{ SiemensS7EnhOption, SiemensS7EnhOptionValue },
      { GETcpOption, GeTcpOptionValue }
    };

    /// <summary>
    /// These are consts, so the static dictionaries above can use them although they are declared
    /// later; static readonly fields here would still be null when those initializers run.
    /// </summary>
    private const string EthernetIpOptionValue = "CLXEIP";
    private const string BackPlaneOptionValue = "CLXBP";
    private const string MbmSerialOptionValue = "MBM:Serial";
    private const string MbmTcpOptionValue = "MBM:TCP";
    private const string SiemensS7OptionValue = "SIEMENS7";
    private const string SiemensS7EnhOptionValue = "S7HAWK";
    private const string GeTcpOptionValue = "GETCP";

    //Categories
    public const string AutomationToAutomationOption = "Automation/Automation transaction";
		public const string AutomationToAppOption	 = "Automation/Application transaction";
		public const string AutomationToDatabaseOption ="Automation/Database transaction";
		public const string AppToAppOption			 = "Application/Application transaction";
		public const string AppToDatabaseOption		 = "Application/Database transaction";
		
		public const string LicenseInstalled = "license installed";
		
		//Old Options
		public const string OldAutomationToJMSOption	= "Automation/JMS transaction";
		public const string OldJMSToJMSOption	 		= "JMS/JMS transaction";
		public const string OldJMSToDatabaseOption		= "JMS/Database transaction";
		public const string OldJMSOption				= "JMS";
		
		public int Version;
		public string HWSerialNum;
	    public string HWData;
		
		//store the original hw even if we rewrite it with other stuff
		public string OriginalHWData;
		public int ProductCode;
		/// <summary>
		/// The XML constructor falls back to DateTime.MaxValue and Int32.MaxValue when the
		/// ExpirationTime or ExpirationDays attribute is missing or empty.
		/// </summary>
		public DateTime ExpirationTime;
		public int ExpirationDays; //Backwards compatibility.
		/// <summary>
		/// IsValid and HWMatches are saved and loaded but take no part in Equals.
		/// </summary>
		public bool IsValid;
		public bool HWMatches;
		//Mapping from option name to option value
		public Dictionary<string, string> Options = new Dictionary<string, string>();
		
		#region Java Schematic options mapping
		
		/// <summary>
		/// Leaves every field at its type default: Version 0, strings null, ExpirationTime
		/// DateTime.MinValue and an empty Options, unlike the MaxValue fallbacks of the XML
		/// constructor.
		/// </summary>
		public LicenseInfo(){
		}
		
		/// <summary>
		/// Returns true when any of the nine Java or WMQ names is present in one license and absent
		/// from the other; only presence is compared, so a changed value alone returns false.
		/// Example: old license holds WMQ, this one does not, giving true. oldLicense must not be
		/// null.
		/// </summary>
		public bool RestartRequired(LicenseInfo oldLicense)
	    {
	    	if(Options.ContainsKey(JMSWASOption) != oldLicense.Options.ContainsKey(JMSWASOption) ||
	    	    Options.ContainsKey(JMSJBossOption) != oldLicense.Options.ContainsKey(JMSJBossOption) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP02Option) != oldLicense.Options.ContainsKey(JMSJBossRH4_3_0_GA_CP02Option) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP04Option) != oldLicense.Options.ContainsKey(JMSJBossRH4_3_0_GA_CP04Option) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP08Option) != oldLicense.Options.ContainsKey(JMSJBossRH4_3_0_GA_CP08Option) ||
                Options.ContainsKey(JMSJBossRH5_0_0_GAOption) != oldLicense.Options.ContainsKey(JMSJBossRH5_0_0_GAOption) ||
                Options.ContainsKey(JMSJBossRH5_1_0_GAOption) != oldLicense.Options.ContainsKey(JMSJBossRH5_1_0_GAOption) ||
                Options.ContainsKey(JMSGF3_1_1Option) != oldLicense.Options.ContainsKey(JMSGF3_1_1Option) ||
	    	    Options.ContainsKey(WMQOption) != oldLicense.Options.ContainsKey(WMQOption))
	    	{
	    		return true;
	    	}
	    	return false;
	    }

	    /// <summary>
	    /// True if at least one of the same nine names checked by RestartRequired is present,
	    /// whatever its value.
	    /// </summary>
	    public bool UsesJava()
	    {
	    	return Options.ContainsKey(JMSWASOption) ||
	    	    Options.ContainsKey(JMSJBossOption) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP02Option) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP04Option) ||
                Options.ContainsKey(JMSJBossRH4_3_0_GA_CP08Option) ||
                Options.ContainsKey(JMSJBossRH5_0_0_GAOption) ||
                Options.ContainsKey(JMSJBossRH5_1_0_GAOption) ||
                Options.ContainsKey(JMSGF3_1_1Option) ||
	    	    Options.ContainsKey(WMQOption);
	    }
	    
	    /// <summary>
	    /// Only the zDB2 option counts here; iDB2 and DB2 do not.
	    /// </summary>
	    public bool UsesDDTek()
	    {
	    	return Options.ContainsKey(zDB2Option);
	    }
	    
		#endregion
		
		#region Loading/saving
		/// <summary>
		/// GetAttribute returns an empty string for a missing attribute, so Version, ProductCode
		/// and HWMatches must be present and well formed or their Parse calls throw; the other
		/// attributes fall back to defaults.
		/// </summary>
		public LicenseInfo(XmlElement elem)
		{
			Version = Int32.Parse((string)elem.GetAttribute("Version"), CultureInfo.InvariantCulture);
			
			//Check for old licenses that don't have this option set on them, and return valid by default
			if( string.IsNullOrEmpty(elem.GetAttribute("IsValid")) ) {
				IsValid = true;
			} else {
				// Boolean.Parse ignores case, which accepts the True or False that Export writes
				// through ToString.
				IsValid = Boolean.Parse((string)elem.GetAttribute("IsValid"));
			}
			HWData = elem.GetAttribute("HWData");
			ProductCode = Int32.Parse((string)elem.GetAttribute("ProductCode"), CultureInfo.InvariantCulture);
			HWMatches = bool.Parse((string)elem.GetAttribute("HWMatches"));
			HWSerialNum = (string)elem.GetAttribute("HWSerialNum");
			//Check for old licenses that don't have this option set on them.
			OriginalHWData = (string)elem.GetAttribute("OriginalHWData");

			string expTimeStr = elem.GetAttribute("ExpirationTime");
			// The attribute holds DateTime ticks, the same number Export writes, so saving and
			// reloading restores the same value, including MaxValue.
			ExpirationTime = !string.IsNullOrEmpty(expTimeStr) ? new DateTime(Int64.Parse(expTimeStr, CultureInfo.InvariantCulture)) : DateTime.MaxValue;
			
			string expDaysStr = elem.GetAttribute("ExpirationDays");
			ExpirationDays = !string.IsNullOrEmpty(expDaysStr) ? Int32.Parse(expDaysStr, CultureInfo.InvariantCulture) : Int32.MaxValue;

			// A later Option element overwrites an earlier one with the same final name: a file
			// holding both JMS and JMS (WAS) keeps whichever value comes last in document order.
			foreach (XmlElement opElem in elem.SelectNodes("Option")) {
				string opName  = opElem.GetAttribute("Name");
				string opValue = opElem.GetAttribute("Value");

				switch (opName) {
				case LicenseInfo.OldAutomationToJMSOption:
					Options[LicenseInfo.AutomationToAppOption] = opValue;
					break;
				case LicenseInfo.OldJMSToDatabaseOption:
					Options[LicenseInfo.AppToDatabaseOption] = opValue;
					break;
				case LicenseInfo.OldJMSToJMSOption:
					Options[LicenseInfo.AppToAppOption] = opValue;
					break;
				case LicenseInfo.OldJMSOption:
					Options[LicenseInfo.JMSWASOption] = opValue;
					break;
				default:
					Options[opName] = opValue;
					break;
				}
			}
		}


		public XmlElement Export(XmlDocument doc)
		{
			XmlElement infoElem = doc.CreateElement("LicenseInfo");
			// Numbers use the invariant culture so a file written under one locale parses under
			// another.
			infoElem.SetAttribute("Version", Version.ToString(CultureInfo.InvariantCulture.NumberFormat));
			infoElem.SetAttribute("IsValid", IsValid.ToString());
			infoElem.SetAttribute("HWData", HWData);
			infoElem.SetAttribute("HWSerialNum", HWSerialNum);
			infoElem.SetAttribute("ProductCode", ProductCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
			infoElem.SetAttribute("HWMatches", HWMatches.ToString());
			// Only the tick count is written, so the DateTimeKind of ExpirationTime is not stored
			// and reads back as Unspecified.
			infoElem.SetAttribute("ExpirationTime", ExpirationTime.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat));
			infoElem.SetAttribute("ExpirationDays", ExpirationDays.ToString(CultureInfo.InvariantCulture.NumberFormat));
			infoElem.SetAttribute("OriginalHWData",OriginalHWData);
			foreach(string key in Options.Keys) {
				XmlElement opElem = doc.CreateElement("Option");
				opElem.SetAttribute("Name", key);
				opElem.SetAttribute("Value", Options[key]);
				infoElem.AppendChild(opElem);
			}
			return infoElem;
		}

		public static LicenseInfo Load(byte[] licenseData, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
		{
			// Wraps the bytes in a MemoryStream and defers to the stream overload, which checks
			// the key, decrypts and verifies.
			return Load(new MemoryStream(licenseData), moduleKey, sellelinKey);
		}
		
		public static LicenseInfo Load(string licenseFile, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
		{
			FileStream f=null;
			// PublicOnly is true when the key has no private part, and decrypting needs the
			// module's private key, so this fails before touching the file.
			if(moduleKey.PublicOnly) { throw new Exception("Cannot load license - key missing");}
			try {
				f = new FileStream(licenseFile, FileMode.Open);
				return Load(f, moduleKey, sellelinKey);
			} catch (Exception e) {
				// Any failure, including the exception already wrapped by the stream overload, is
				// wrapped again, so the root cause sits two InnerException levels down.
				throw new Exception("Exception while loading license",e);
			} finally {
				if (f != null)
				{
					try { f.Close(); }
					catch (Exception e) { throw new Exception("Exception closing file", e); }
				}
			}
		}

		public static LicenseInfo Load(Stream inStream, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
		{
			if(moduleKey.PublicOnly) { throw new Exception("Cannot load license - key missing");}
			
			try {
				XmlDocument doc = Util.DecryptXML(inStream, moduleKey);
				// The document is decrypted with the module key first and only then checked
				// against the SELLELIN signature; the signature covers the plain XML.
				if (Util.VerifySignature(doc, sellelinKey)) {
					return new LicenseInfo((XmlElement)doc.FirstChild);
				} else {
					// This throw is caught by the catch below and reappears as the inner exception
					// of its wrapper.
					throw new Exception("License signature invalid");
				}
			} catch(Exception e) {
				throw new Exception("Exception while loading license",e);
			}
		}
		
		public void Save(string filename, RSACryptoServiceProvider sellelinKey, RSACryptoServiceProvider moduleKey)
		{
			// Signing needs the SELLELIN private key; moduleKey is only used to encrypt.
			if(sellelinKey.PublicOnly) { throw new Exception("Can't save license - key missing");}

			// FileMode.Create replaces any existing file of that name.
			using(FileStream f = new FileStream(filename, FileMode.Create)) {
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(Export(doc));
				
				// Signing happens on the plain XML before encryption, matching Load, which
				// verifies the signature only after decrypting.
				Util.SignXML(doc, sellelinKey);
				
				byte[] encrypted = Util.EncryptXML(doc, moduleKey);
				f.Write(encrypted, 0, encrypted.Length);
			}
		}
		#endregion
		
		public override bool Equals(object obj)
		{
			LicenseInfo li = (LicenseInfo)obj;
			if (Version != li.Version) return false;
			if (HWData != li.HWData) return false;
			if (HWSerialNum != li.HWSerialNum) return false;
			if (ProductCode != li.ProductCode) return false;
			if (ExpirationTime != li.ExpirationTime) return false;
			if (ExpirationDays != li.ExpirationDays) return false;
			if (OriginalHWData != li.OriginalHWData) return false;
			// Counts are compared first, so once every key here is found in li the two key sets
			// are equal. Example: {A:1,B:2} against {A:1,B:2,C:3} fails on the count alone.
			if (Options.Count != li.Options.Count) return false;
			foreach (string key in Options.Keys) {
				string val;
				if (!li.Options.TryGetValue(key, out val)) return false;
				if (Options[key] != val) return false;
			}
			return true;
		}
		public override int GetHashCode()
		{
			return Version.GetHashCode() + HWData.GetHashCode() +
				ExpirationTime.GetHashCode() + ExpirationDays.GetHashCode() +
				OriginalHWData.GetHashCode() + Options.GetHashCode()+HWSerialNum.GetHashCode();
		}

		// Create a copy of this object that shares no mutable values
		// with the original.  This method assumes all members are
		// immutable except Options.
		public object Clone()
		{
			// MemberwiseClone copies every field, then Options is replaced by a new dictionary
			// with the same pairs; a null Options stays null in the copy.
			LicenseInfo newObj = (LicenseInfo) this.MemberwiseClone();
			if (Options != null) {
				newObj.Options = new Dictionary<string, string>(Options);
			}
			return newObj;
		}
	}
}
