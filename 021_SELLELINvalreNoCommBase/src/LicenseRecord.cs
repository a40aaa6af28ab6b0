/*
 * Keeps which licenses have been accepted and by whom, as a map from license name to accepting
 * user. It can be loaded from and exported to XML, seeded with a fixed set of entries, or extended
 * from JSON text listing name/acceptingUser objects.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class LicenseRecord : IXMLExportable
    {
        public static readonly String LICENSE_RECORD_PATH = CBUtil.MakePath("licrecord.xml");

        /// <summary>
        /// Shared instance; nothing in this class assigns it.
        /// </summary>
        public static LicenseRecord Instance;

        public Dictionary<String, String> AcceptedLicenses = new Dictionary<String, String>();

        public LicenseRecord() { }

        public LicenseRecord(IXmlElement elem)
        {
            //no try catch...check on caller side. A failure to read the license record may issually cause valreNo not to start !!!
            IXmlNodeList licensesElem = elem.SelectNodes("License");
            foreach (IXmlElement licElem in licensesElem)
            {
                // If a name appears twice, the user from its last element is kept.
                AcceptedLicenses[licElem.GetAttribute("Name")] = licElem.GetAttribute("AcceptingUser");
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("LicenseRecord");

            IEnumerator<String> enumerator = AcceptedLicenses.Keys.GetEnumerator();
            while (enumerator.MoveNext())
            {
                IXmlElement licElem = doc.CreateElement("License");
                licElem.SetAttribute("Name", enumerator.Current);
                licElem.SetAttribute("AcceptingUser", AcceptedLicenses[enumerator.Current]);
                elem.AppendChild(licElem);
            }

            return elem;
        }

        public void InitDummyRecord()
        {
            // Every seeded license is recorded as accepted by "admin", overwriting any existing
            // entries with these names.
            AcceptedLicenses["Runtime"] = "admin";
            AcceptedLicenses["Licese expired and appliance halted warning"] = "admin";
            AcceptedLicenses["EtherNet/IP"] = "admin";
            AcceptedLicenses["Control Logix Rack"] = "admin";
            AcceptedLicenses["OPC Server"] = "admin";
            AcceptedLicenses["OPC Client"] = "admin";
        }

        /// <summary>
        /// Repeats until the helper reports -1, which happens when no further '{' or no following
        /// '}' is left.
        /// </summary>
        public void AddLicenseRecordsFromJSON(String strJSON)
        {
            int nextStart = 0;
            for (; nextStart != -1; )
            {
                nextStart = GetNextLicenseRecordFromJSON(nextStart, strJSON);
            }
        }

        private int GetNextLicenseRecordFromJSON(int startPos, String strJSON)
        {
            // Scanning resumes from the position just after the previous record's '}'.
            startPos = strJSON.IndexOf('{', startPos);
            if (startPos == -1) // didnt find '{'
            {
                return -1;
            }

            int endPos = strJSON.IndexOf('}', startPos);
            if (endPos == -1)
            {
                return -1;
            }

            // Records must be flat, because the substring ends at the first '}'. For [{"name":"OPC
            // Server","acceptingUser":"admin"}] it spans from the '{' at index 1 through the
            // closing brace, and the next call finds no '{' and returns -1.
            String licenseRecordString = strJSON.Substring(startPos, endPos - startPos + 1);

            String acceptingUser = "";
            String licenseName = "";

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            var dict = serializer.Deserialize<Dictionary<String, String>>(licenseRecordString);
            foreach (var entry in dict)
            {
                if (entry.Key == "acceptingUser")
                {
                    acceptingUser = entry.Value;
                }
                else
                {
                    if (entry.Key == "name")
                    {
                        licenseName = entry.Value;
                    }
                }
            }

            // A record missing name or acceptingUser, or with either value empty, is skipped, but
            // scanning still continues.
            if (!StringUtility.IsEmpty(licenseName) && !StringUtility.IsEmpty(acceptingUser))
            {
                AcceptedLicenses[licenseName] = acceptingUser;
            }

            return (endPos + 1);
        }
    }
}
