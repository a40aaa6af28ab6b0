/*
 * Carries one file name to the module for deletion. The name travels as an XML attribute and the
 * command goes to a fixed URL. Only a user holding either of two permissions may run it.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This command is sent to the module to delete a file
    /// </summary>
    public class DeleteFileCommand : Command
    {
        public String Filename;

        #region IXMLExportable Members

        public override string URL
        {
            get { return "/runtime/appliance/deletefile"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public DeleteFileCommand(String filename)
        {
            this.Filename = filename;
        }

        /// <summary>
        /// Reads the same Filename attribute that Export writes, so the two names must stay
        /// identical for a command to survive an export and re-import.
        /// </summary>
        public DeleteFileCommand(IXmlElement elem) : base(elem) 
        {
            this.Filename = elem.GetAttribute("Filename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement e = base.Export(doc);
            e.SetAttribute("Type", "DeleteFileCommand");
            e.SetAttribute("Filename", this.Filename);
            return e;
        }

        /// <summary>
        /// Either permission is enough, and the second check is skipped once the first one passes.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // The administration screens and the automation tag list update delete files.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name)
                || provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }

        #endregion
    }    
}
