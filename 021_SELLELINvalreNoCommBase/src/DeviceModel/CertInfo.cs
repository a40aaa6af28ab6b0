/*
 * Holds one certificate's name, expiry time, thumbprint and CertType category, and converts the
 * first three to and from a "Cert" XML element. The XML form carries no type, so a category
 * survives a round trip only if it is set again through the Type setter.
 */
using System;
using SELLELIN.Tools;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    public class CertInfo : IXMLExportable
    {
        public enum CertType { Own, TrustedUser, TrustedApp, RejectedApp, AppIssuer };

        private string name;
        private DateTime validTo;
        private string thumbprint;
        private CertType type;

        public string Name
        {
            get { return name; }
        }

        public DateTime ValidTo
        {
            get { return validTo; }
        }

        public string Thumbprint
        {
            get { return thumbprint; }
        }

        public CertType Type
        {
            get { return type; }
            set { type = value; }
        }

        public CertInfo(string name, DateTime validTo, string thumbprint, CertType type)
        {
            this.name = name;
            this.validTo = validTo;
            this.thumbprint = thumbprint;
            this.type = type;
        }

        /// <summary>
        /// Type is not read here, so it starts as Own, the enum's first member and default value,
        /// until a caller assigns it.
        /// </summary>
        public CertInfo(IXmlElement elem)
        {
            name = elem.GetAttribute("name");
            validTo = new DateTime(long.Parse(elem.GetAttribute("validTo"), CultureInfo.InvariantCulture));
            thumbprint = elem.GetAttribute("thumbprint");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("Cert");
            elem.SetAttribute("name", name);
            // Stores the raw tick count in invariant culture, so the constructor above rebuilds
            // the same DateTime whatever the machine's locale. DateTimeKind is not kept.
            elem.SetAttribute("validTo", validTo.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("thumbprint", thumbprint);
            return elem;
        }
    }
}
