/*
 * Holds a request to copy one file to another path, with an overwrite flag, and round-trips it
 * through XML: the element constructor reads back the same attributes that Export writes. Running
 * it requires either of two permissions.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class CopyFileCommand : Command
    {
        public string srcFilename;
        public string destFilename;
        public bool overwrite;

        public CopyFileCommand(string srcFilename, string destFilename, bool overwrite)
        {
            this.srcFilename = srcFilename;
            this.destFilename = destFilename;
            this.overwrite = overwrite;
        }

        public CopyFileCommand(IXmlElement elem)
            : base(elem)
        {
            this.srcFilename = elem.GetAttribute("SrcFilename");
            this.destFilename = elem.GetAttribute("DestFilename");
            // bool.Parse accepts "True" or "False" in any case and throws otherwise, so an element
            // without a valid Overwrite attribute fails construction.
            this.overwrite = bool.Parse(elem.GetAttribute("Overwrite"));
        }

        #region IXMLExportable Members
        public override IXmlElement Export(IXmlDocument doc)
        {
            // Base attributes are written first, then "Type" tags the element as this command
            // kind.
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CopyFileCommand");
            elem.SetAttribute("SrcFilename", this.srcFilename);
            elem.SetAttribute("DestFilename", this.destFilename);
            // bool.ToString writes "True" or "False", which the element constructor's bool.Parse
            // reads back.
            elem.SetAttribute("Overwrite", this.overwrite.ToString());
            return elem;
        }
        #endregion

        /// <summary>
        /// Either permission alone is enough; EDIT_DEVTREE is checked only when the ADMIN check
        /// fails.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // The administration screens and the automation tag list update copy files.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name)
                || provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }
    }
}
