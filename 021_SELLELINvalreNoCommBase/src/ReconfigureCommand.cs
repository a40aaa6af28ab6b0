/*
 * Carries a file name in a command that is flagged to notify all clients. The file name is
 * restored from and exported to the Filename attribute, and only users holding the ADMIN
 * permission pass CheckPermissions.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class ReconfigureCommand : Command
    {
        public override bool NotifyAllClients 
        { 
            get 
            {
                return true;
            } 
        }


        public string Filename;

        /// <summary>
        /// No base XML state exists here; the base parameterless constructor runs.
        /// </summary>
        public ReconfigureCommand(string filename)
        {
            Filename = filename;
        }

        public ReconfigureCommand(IXmlElement elem)
            : base(elem)
        {
            Filename = elem.GetAttribute("Filename");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ReconfigureCommand");
            elem.SetAttribute("Filename", this.Filename);

            return elem;
        }


        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
