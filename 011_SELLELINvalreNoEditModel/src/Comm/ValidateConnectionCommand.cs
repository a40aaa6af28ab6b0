/*
 * Carries one configuration object whose connection is to be validated: an adapter, an endpoint or
 * trigger with its parent adapter, or SMTP or FTP settings. Each code constructor sets
 * ValidateType to match the object it stores. Export writes ValidateType as the enum name and
 * appends every non-null object as a child element. The XML constructor parses the type and
 * rebuilds whichever child elements it finds, building adapters, endpoints and triggers through
 * the supplied IConfigObjectFactory.
 */
using System;
using SELLELIN.valreNo.EditModel.Adapters;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Export and the XML constructor use the member names via ToString and Enum.Parse, not these
    /// Description texts; FTPSettings is described as "FtpSettings".
    /// </summary>
    public enum ValidateType
    {
        [System.ComponentModel.Description("Adapter")]	Adapter,
        [System.ComponentModel.Description("Endpoint")]	Endpoint,
        [System.ComponentModel.Description("Trigger")]	Trigger,
        [System.ComponentModel.Description("SMTPSettings")]	SMTPSettings,
        [System.ComponentModel.Description("FtpSettings")]	FTPSettings,
    };

    public class ValidateConnectionCommand:Command
    {
        /// <summary>
        /// Says which of the object fields is meant. The code constructors leave the other fields
        /// null, except Adapter, which also holds the parent for Endpoint and Trigger.
        /// </summary>
        public ValidateType ValidateType;
        public SELLELIN.valreNo.EditModel.Adapters.Adapter Adapter;
        public SELLELIN.valreNo.EditModel.Adapters.Endpoint Endpoint;
        public SELLELIN.valreNo.EditModel.Trigger Trigger;
        public SMTPSettings SmtpSettings;
        public FtpSettings FtpSettings;


        public ValidateConnectionCommand(SELLELIN.valreNo.EditModel.Adapters.Adapter adapter)
        {
            this.ValidateType = ValidateType.Adapter;
            this.Adapter = adapter;
        }

        public ValidateConnectionCommand(SELLELIN.valreNo.EditModel.Adapters.Endpoint endpoint, SELLELIN.valreNo.EditModel.Adapters.Adapter parent)
        {
            this.ValidateType = ValidateType.Endpoint;
            this.Endpoint = endpoint;
            this.Adapter = parent;
        }

        public ValidateConnectionCommand(Trigger trigger, SELLELIN.valreNo.EditModel.Adapters.Adapter parent)
        {
            this.ValidateType = ValidateType.Trigger;
            this.Trigger = trigger;
            this.Adapter = parent;
        }

        public ValidateConnectionCommand(SMTPSettings settings)
        {
            this.ValidateType = ValidateType.SMTPSettings;
            this.SmtpSettings = settings;
        }

        public ValidateConnectionCommand(FtpSettings settings)
        {
            this.ValidateType = ValidateType.FTPSettings;
            this.FtpSettings = settings;
        }

        public ValidateConnectionCommand(IConfigObjectFactory configObjectFactory, XmlElement elem) : base(elem)
        {
            string sValidateType = elem.GetAttribute("ValidateType");
            // An absent or empty ValidateType attribute falls back to Adapter; any other text must
            // be an exact member name, or Enum.Parse throws.
            if (String.IsNullOrEmpty(sValidateType))
            {
                this.ValidateType = ValidateType.Adapter;
            }
            else
            {
                this.ValidateType = (ValidateType)Enum.Parse(typeof(ValidateType), sValidateType);
            }

            // Child objects are read by element name, independently of ValidateType, so the
            // Endpoint case fills both Endpoint and Adapter from their own elements. Each factory
            // call receives null as its first argument.
            XmlElement adapterElement = elem.SelectSingleNode("Adapter") as XmlElement;
            if (adapterElement != null)
            {
                this.Adapter = configObjectFactory.CreateAdapter(null, adapterElement);
            }

            XmlElement endpointElement = elem.SelectSingleNode("Endpoint") as XmlElement;
            if (endpointElement != null)
            {
                this.Endpoint = configObjectFactory.CreateEndpoint(null, endpointElement);
            }

            // The trigger is looked up under the name ETrigger, so this must match the element
            // name that Trigger.Export writes, or the trigger is not read back.
            XmlElement triggerElement = elem.SelectSingleNode("ETrigger") as XmlElement;
            if (triggerElement != null)
            {
                this.Trigger = configObjectFactory.CreateTrigger(null, triggerElement);
            }

            XmlElement smtpSettingsElement = elem.SelectSingleNode("SMTPSettings") as XmlElement;
            if (smtpSettingsElement != null)
            {
                this.SmtpSettings = new SMTPSettings(smtpSettingsElement);
            }

            // Likewise looked up as FTPSettings, which must match the element name
            // FtpSettings.Export writes.
            XmlElement ftpSettingsElement = elem.SelectSingleNode("FTPSettings") as XmlElement;
            if (ftpSettingsElement != null)
            {
                this.FtpSettings = new FtpSettings(ftpSettingsElement);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement child = base.Export(doc);

            child.SetAttribute("Type", "ValidateConnectionCommand");
            child.SetAttribute("ValidateType", this.ValidateType.ToString());

            // The order of the appended children does not matter on read, since each one is found
            // by name with SelectSingleNode.
            if (Adapter != null)
            {
                child.AppendChild(Adapter.Export(doc));
            }
            if (Endpoint != null)
            {
                child.AppendChild(Endpoint.Export(doc));
            }
            if (Trigger != null)
            {
                child.AppendChild(Trigger.Export(doc));
            }
            if (SmtpSettings != null)
            {
                child.AppendChild(SmtpSettings.Export(doc));
            }
            if (FtpSettings != null)
            {
                child.AppendChild(FtpSettings.Export(doc));
            }
            return child;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return true;
        }

    }
}
