using System;
using System.IO;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Exports the static data below a parent container.
    /// </summary>
    public class ExportStaticDataCommand : Command
    {
        /// <summary>
        /// Path to export data to
        /// </summary>
        protected string parentPath;

        /// <summary>
        /// URI to request data from
        /// </summary>
        public override string URL
        {
            get { return "/runtime/raclient/exportstaticdata"; }
        }

        /// <summary>
        /// The HTTP Method for the command
        /// </summary>
        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.PostXml; }
        }

        /// <summary>
        /// The path to the parent container
        /// </summary>
        public string ParentPath
        {
            get 
            {
                return parentPath;
            }
        }

        /// <summary>
        /// Create a command
        /// </summary>
        /// <param name="parentPath">the path to the parent container</param>
        public ExportStaticDataCommand(string parentPath) : base() 
        {
            this.parentPath = parentPath;
        }

        /// <summary>
        /// Create an instance from xml encoded data
        /// </summary>
        /// <param name="elem">the xml encoded data</param>
        public ExportStaticDataCommand(IXmlElement elem) : base(elem) 
        {
            // ParentPath is required on the wire, and Export always writes it so the command reads
            // back.
            parentPath = elem.GetAttribute("ParentPath");
        }


        /// <summary>
        /// Export command to an XML element
        /// </summary>
        /// <param name="doc"></param>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ExportStaticDataCommand");
            elem.SetAttribute("ParentPath", parentPath);
            return elem;
        }

        /// <summary>
        /// The command requires the permission to edit the device tree.
        /// </summary>
        /// <param name="provider">provides a method to check permissions</param>
        /// <returns>true if the session has permission, false otherwise.</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // This needs the device-tree edit permission, not general EDIT.
            return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name); 
        }
    }
}
