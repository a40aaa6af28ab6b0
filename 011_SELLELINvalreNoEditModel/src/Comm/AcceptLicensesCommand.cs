/*
 * Carries a list of license names. Export writes one License child element per name, with the name
 * in its Name attribute, and the XML constructor reads them back in the same order. Only a user
 * with the ADMIN permission passes the check.
 */
using SELLELIN.valreNo.EditModel.Security;

using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class AcceptLicensesCommand : Command
    {
        public IList<string> Licenses = new List<string>();

        public AcceptLicensesCommand(IList<string> licenses)
        {
            // Replaces the default list with the caller's list, so later changes to that list show
            // up in the command.
            this.Licenses = licenses;
        }

        public AcceptLicensesCommand(XmlElement elem) : base(elem)
        {
            foreach (XmlElement licenseElem in elem.SelectNodes("License"))
                Licenses.Add(licenseElem.GetAttribute("Name"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "AcceptLicensesCommand");
            foreach (string licenseName in Licenses)
            {
                XmlElement licenseElem = doc.CreateElement("License");
                licenseElem.SetAttribute("Name", licenseName);
                elem.AppendChild(licenseElem);
            }

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
