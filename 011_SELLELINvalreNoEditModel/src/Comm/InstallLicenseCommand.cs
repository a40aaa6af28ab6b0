using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// A command to install a new license file.
    /// </summary>
    public class InstallLicenseCommand : SettingsCommand
    {
        /// <summary> 
        /// The license file data.
        /// </summary>
        public readonly byte[] LicenseData;

        /// <summary>
        /// True if we should start the grace period when installing this license.
        /// </summary>
        public readonly bool StartGracePeriod;

        /// <summary>
        /// If true, we'll allow the service to restart instead of rebooting.
        /// </summary>
        public bool AllowRestart;

        /// <summary>
        /// Approximately how long we expect the command itself to take to execute.
        /// </summary>
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(1.5);

        /// <summary>
        /// Approximately how long the service takes to reconnect and should wait before reporting errors if it doesn't come back up.
        /// </summary>
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        /// <summary> 
        /// Create an install license command.
        /// </summary>
        /// <param name="licenseData">The license file data.</param>
        /// <param name="startGracePeriod">True if we should start the grace period</param>
        /// <param name="allowRestart"></param>
        public InstallLicenseCommand(byte[] licenseData, bool startGracePeriod, bool allowRestart){
            this.LicenseData = licenseData;
            this.StartGracePeriod = startGracePeriod;
            this.AllowRestart = allowRestart;
        }

        /// <summary>
        /// Create an install license command from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public InstallLicenseCommand(XmlElement elem) : base(elem){
            // All three attributes are required. When one is missing, GetAttribute returns an
            // empty string and bool.Parse throws.
            this.StartGracePeriod = bool.Parse(elem.GetAttribute("StartGracePeriod"));
            this.AllowRestart = bool.Parse(elem.GetAttribute("AllowRestart"));
            // Decodes the base64 text written by Export.
            this.LicenseData = Convert.FromBase64String(elem.GetAttribute("LicenseData"));
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc) {
            XmlElement ret =  base.Export(doc);
            ret.SetAttribute("Type", "InstallLicenseCommand");
            // bool.ToString writes True or False, and bool.Parse accepts either when loading.
            ret.SetAttribute("StartGracePeriod", this.StartGracePeriod.ToString());
            ret.SetAttribute("AllowRestart", this.AllowRestart.ToString());
            // LicenseData must be non-null; Convert.ToBase64String throws on null.
            ret.SetAttribute("LicenseData", Convert.ToBase64String(this.LicenseData));
            return ret;
        }

        //Docs from base class.
        public override CommandResponse Execute(string username, Config config) {
            throw new NotImplementedException("An invalid license was selected.");
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            // Only users with ADMIN permission may install a license.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        //Docs from base class.
        public override bool NotifyAllClients {
            // Always true for this command.
            get { return true; }
        }

        //Docs from base class.
        public override string GetAuditMessage(string username){ 
            // The username is placed into the audit text exactly as given.
            return username + " installed a new license file";
        }
    }
}
