/*
 * Holds a list of license names to accept, stores it in XML as License child elements with a Name
 * attribute, and reads it back from that form. For the HTTP request it builds a JSON array body,
 * pairing the stored user name with each license name. Running it requires the caller's user to
 * hold the ADMIN permission.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class AcceptLicensesCommand : Command
    {
        public IList<string> Licenses = new List<string>();
        string m_username;

        public AcceptLicensesCommand(IList<string> licenses)
            : base()
        {
            this.Licenses = licenses;

        }

        public AcceptLicensesCommand(IList<string> licenses, string username)
            : base()
        {
            this.Licenses = licenses;
            m_username = username;
        }
        
        
        /// <summary>
        /// Each License child's Name attribute is appended, in document order, to the list created
        /// by the field initializer. Export writes the same shape, so an exported command reads
        /// back with the same names in the same order.
        /// </summary>
        public AcceptLicensesCommand(IXmlElement elem)
            : base(elem)
        {
            IXmlNodeList list = elem.SelectNodes("License");
            foreach(IXmlElement li in list)
            {
                this.Licenses.Add(li.GetAttribute("Name"));
            }
        }

        #region IXMLExportable Members
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // The Type attribute is set to the class name on top of whatever base.Export already
            // wrote.
            elem.SetAttribute("Type", "AcceptLicensesCommand");
            foreach (string l in this.Licenses)
            {
                IXmlElement licElem = doc.CreateElement("License");
                licElem.SetAttribute("Name", l);
                elem.AppendChild(licElem);
            }

            return elem;
        }
        #endregion

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, SELLELIN.valreNo.CommBase.Security.Permission.ADMIN.Name);
        }

        public override string URL
        {
            get
            {
                return "/runtime/core/license/acceptance";
            }
        }

        public override int HTTPMethod
        {
            get
            {
                return 1;
            }
        }

        public override string HTTPPostData
        {
            get
            {
                // The comma goes before every entry except the first. Licenses "A" and "B" give
                // "[\n{...A},\n{...B}\n]", and an empty list gives "[\n\n]".
                string s = "[\n";
                bool first = true;
                foreach (string l in Licenses)
                {
                    if (!first)
                    {
                        s += ",\n";
                    }
                    else
                    {
                        first = false;
                    }
                    s += "{\"acceptingUser\": \"" + m_username + "\", \"name\": \"" + l + "\"}";
                }
                s += "\n]";
                return s;
            }
        }
    }
}
