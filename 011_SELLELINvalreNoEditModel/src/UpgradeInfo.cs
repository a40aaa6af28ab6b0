/*
 * Holds upgrade metadata read from the root element of an XML document: the resulting version, an
 * estimated time, a product code, an appliance type, and a list of allowed versions. Init fills
 * the public fields, and Export rebuilds a document with the same attributes and AllowedVersion
 * children.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class UpgradeInfo
    {
        public UpgradeInfo() //default constructor
        {
        }

        public UpgradeInfo(String filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            Init(doc);
        }

        public UpgradeInfo(XmlDocument doc)
        {
            Init(doc);
        }

        /// <summary>
        /// The root element's name is not checked. Missing string attributes come back from
        /// GetAttribute as empty strings.
        /// </summary>
        public void Init(XmlDocument doc)
        {
            XmlElement rootElem = doc.DocumentElement;

            versionAfterUpdate = rootElem.GetAttribute("VersionAfterUpdate");

            String estimatedTimeStr = rootElem.GetAttribute("EstimatedTime");
            // When EstimatedTime is absent, the field keeps its current value, which is -1 on a
            // fresh instance. A non-numeric value makes int.Parse throw.
            if (string.IsNullOrEmpty(estimatedTimeStr) == false)
            {
                estimatedTime = int.Parse(estimatedTimeStr, CultureInfo.InvariantCulture);
            }

            // Unlike estimatedTime, the product code is reset to 0 first, so a missing attribute
            // yields 0 even on reuse.
            productCode = 0;
            String productCodeStr = rootElem.GetAttribute("ProductCode");
            if (string.IsNullOrEmpty(productCodeStr) == false)
            {
                productCode = uint.Parse(productCodeStr, CultureInfo.InvariantCulture);
            }

            applianceType = rootElem.GetAttribute("ApplianceType");

            XmlNodeList versionElems = rootElem.SelectNodes("AllowedVersion");
            // The versions are appended without clearing the list, so calling Init a second time
            // adds to the versions already there.
            foreach (XmlElement versionElem in versionElems)
            {
                allowedVersions.Add(versionElem.GetAttribute("Version"));
            }
        }

        public XmlDocument Export()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement rootElem = doc.CreateElement("UpgradeInfo");
            doc.AppendChild(rootElem);

            rootElem.SetAttribute("VersionAfterUpdate", versionAfterUpdate);
            // Invariant formatting matches the invariant parsing in Init, so the numbers
            // round-trip under any culture. An unset estimated time is written as -1.
            rootElem.SetAttribute("EstimatedTime", estimatedTime.ToString(CultureInfo.InvariantCulture.NumberFormat));
            rootElem.SetAttribute("ProductCode", productCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
            rootElem.SetAttribute("ApplianceType", applianceType);

            foreach (var allowedVersion in allowedVersions)
            {
                XmlElement versionElem = doc.CreateElement("AllowedVersion");
                versionElem.SetAttribute("Version", allowedVersion);
                rootElem.AppendChild(versionElem);
            }

            return doc;
        }

        public String versionAfterUpdate;
        public List<String> allowedVersions = new List<String>();
        public int estimatedTime = -1;
        public UInt32 productCode;
        public String applianceType;
    }
}
