/*
 * Commands that are written to XML with a Type attribute naming their class, rebuilt from that XML
 * by their element constructors, and checked against the caller's permissions. Adding a permission
 * and installing a license need the ADMIN permission, while fetching network routes or the license
 * record is open to any user. The license commands also give an HTTP path and method: installing
 * sends the raw license bytes as a binary PUT body, and fetching parses a JSON reply into a
 * license record. Classes with the RT prefix only forward their constructors.
 */
using System;
using System.Net;
using System.Web;
using System.Security.Principal;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.HWModel;

namespace SELLELIN.valreNo.CommBase.Security
{
    public class AddPermissionCommand : Command
    {
        public PermissionOwner OwnerType;
        public string OwnerName;
        public string PermName;

        public AddPermissionCommand(PermissionOwner ownerType, string ownerName, string permName)
        {
            OwnerType = ownerType;
            OwnerName = ownerName;
            PermName = permName;
        }

        public AddPermissionCommand(IXmlElement elem)
            : base(elem)
        {
            // Enum.Parse is case-sensitive here and matches the member name Export writes with
            // ToString; a name not in PermissionOwner throws.
            OwnerType = (PermissionOwner)Enum.Parse(typeof(PermissionOwner), elem.GetAttribute("OwnerType"));
            OwnerName = elem.GetAttribute("OwnerName");
            PermName = elem.GetAttribute("PermName");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            // Each field is written under the attribute name the XML constructor reads back.
            e.SetAttribute("Type", "AddPermissionCommand");
            e.SetAttribute("OwnerType", OwnerType.ToString());
            e.SetAttribute("OwnerName", OwnerName);
            e.SetAttribute("PermName", PermName);
            return e;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Only holders of the ADMIN permission pass, whatever owner or permission is being
            // added.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }
    }
}

namespace SELLELIN.valreNo.CommBase
{
    public class RTAddPermissionCommand : AddPermissionCommand
    {
        public RTAddPermissionCommand(PermissionOwner ownerType, string ownerName, string permName) : base(ownerType, ownerName, permName) {}

        public RTAddPermissionCommand(IXmlElement elem) : base(elem) {}
    }

    public class RTLoginCommand : LoginCommand
    {
        public RTLoginCommand(string username, string password) : base(username, password) {}
        public RTLoginCommand(IXmlElement elem) : base(elem) { }
    }

    public class GetNetworkRoutesCommand : Command
    {
        public GetNetworkRoutesCommand() { }

        public GetNetworkRoutesCommand(IXmlElement elem) : base(elem) { }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "GetNetworkRoutesCommand");
            return e;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // No permission is checked; every username passes.
            return true;
        }
    }

    public class RTGetNetworkRoutesCommand : GetNetworkRoutesCommand
    {
        public RTGetNetworkRoutesCommand() : base() { }
        public RTGetNetworkRoutesCommand(IXmlElement elem) : base(elem) { }
    }

    public class InstallLicenseCommand : SettingsCommand
    {
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(2);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        public byte[] LicenseData;
        public bool StartGracePeriod;

        public bool AllowRestart;
        /// <summary>
        /// Returns RestartRuntime only when the caller allowed a restart, otherwise
        /// RestartType.None.
        /// </summary>
        public override int WillRequireRestart(ConfigBase config)
        {
            if (AllowRestart)
                return (int)RestartType.RestartRuntime;
            return (int)RestartType.None;
        }

        public InstallLicenseCommand(byte[] licenseData, bool startGracePeriod, bool allowRestart)
        {
            LicenseData = licenseData;
            StartGracePeriod = startGracePeriod;
            AllowRestart = allowRestart;
        }

        public InstallLicenseCommand(IXmlElement elem) : base(elem)
        {
            // bool.Parse accepts the True and False text that Export writes, and the license bytes
            // travel in XML as Base64, decoding back to the same bytes.
            StartGracePeriod = bool.Parse(elem.GetAttribute("StartGracePeriod"));
            AllowRestart = bool.Parse(elem.GetAttribute("AllowRestart"));
            LicenseData = Convert.FromBase64String(elem.GetAttribute("LicenseData"));
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);

            e.SetAttribute("Type", "InstallLicenseCommand");
            e.SetAttribute("StartGracePeriod", StartGracePeriod.ToString());
            e.SetAttribute("AllowRestart", AllowRestart.ToString());
            e.SetAttribute("LicenseData", Convert.ToBase64String(LicenseData));

            return e;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }

        public override bool NotifyAllClients
        {
            get
            {
                return true;
            }
        }

        public override string GetAuditMessage(string username)
        {
            // The audit entry names only the user, not the license contents.
            return username + " installed a new license file";
        }

        public override string URL
        {
            // The license goes to a fixed file path; HTTPMethod and IsHTTPDataBinary make the
            // request a PUT whose body is the raw bytes from HTTPBinaryData rather than text.
            get { return "/runtime/core/license/file/license.lic"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.Put; }
        }

        public override bool IsHTTPDataBinary
        {
            get
            {
                return true;
            }
        }

        public override byte[] HTTPBinaryData
        {
            get
            {
                // Returns the stored LicenseData array itself, not a copy, so changes to that
                // array after construction change what is sent.
                return LicenseData;
            }
        }
    }

    public class GetLicenseRecordCommand : Command
    {
        public GetLicenseRecordCommand()
        {
        }

        public GetLicenseRecordCommand(IXmlElement elem) : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "GetLicenseRecordCommand");
            return e;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // No permission is checked for reading the license record.
            return true;
        }

        public override string URL
        {
            get { return "/runtime/core/license/acceptance"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.Get; }
        }

        public override CommandResponse ConvertResponse(string strResponse, CommandFactorySet commandFactories)
        {
            // The JSON response text is parsed into a new LicenseRecord, and the reply is tagged
            // with this command's CmdId.
            LicenseRecord lic = new LicenseRecord();
            lic.AddLicenseRecordsFromJSON(strResponse);
            return new GetLicenseRecordResponse(CmdId, lic);
        }
    }

}
