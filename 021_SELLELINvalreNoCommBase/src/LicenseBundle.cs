/*
 * Pairs license information with a module public key string and stores them as an encrypted file.
 * Export nests the LicenseInfo element and a ModuleKey element holding the key in a CDATA section.
 * Save builds a fresh document from Export, encrypts it with CryptoUtility and writes the bytes.
 * Load decrypts a file and rebuilds the bundle from the document's first child.
 */
using System;
using SELLELIN.Tools;
using System.Security.Cryptography;
using System.IO;

namespace SELLELIN.valreNo.CommBase
{
    public class LicenseBundle : SELLELIN.Tools.IXMLExportable
    {
        public LicenseInfo LicenseInfo;
        public String ModulePublicKey;

        public LicenseBundle(LicenseInfo info, String modPublicKey)
        {
            this.LicenseInfo = info;
            this.ModulePublicKey = modPublicKey;
        }

        public LicenseBundle(IXmlElement elem)
        {
            // The cast expects the key text to be a CDATA node, as Export writes it.
            IXmlCDataSection modKeyElem = (IXmlCDataSection)elem.SelectSingleNode("ModuleKey/text()");
            this.ModulePublicKey = modKeyElem.Value;
            this.LicenseInfo = new LicenseInfo((IXmlElement)elem.SelectSingleNode("LicenseInfo"));
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("LicenseBundle");
            elem.AppendChild(this.LicenseInfo.Export(doc));
            IXmlElement modKeyElem = doc.CreateElement("ModuleKey");
            modKeyElem.AppendChild(doc.CreateCDataSection(this.ModulePublicKey));
            elem.AppendChild(modKeyElem);

            return elem;
        }

        public static LicenseBundle Load(string filename, RSACryptoServiceProvider sellelinKey)
        {
            // A key holding only public parameters is rejected before the file is opened; loading
            // needs the private part.
            if (sellelinKey.PublicOnly)
            {
                throw new Exception("Can't load license bundle - key missing");
            }

            // FileMode.Open throws if the file does not exist.
            using (FileStream input = new FileStream(filename, FileMode.Open))
            {

                IXmlDocument doc = CryptoUtility.DecryptXML(input, sellelinKey);
                return new LicenseBundle((IXmlElement)(doc.FirstChild));
            }
        }

        public void Save(string filename, RSACryptoServiceProvider sellelinKey)
        {
            IXmlDocument doc = new SELLELIN.Tools.XmlDocumentImpl();
            doc.AppendChild(Export(doc));

            byte[] encryptedData = CryptoUtility.EncryptXML(doc, sellelinKey);

            // FileMode.Create overwrites an existing file, truncating it first.
            using (FileStream output = new FileStream(filename, FileMode.Create))
            {
                output.Write(encryptedData, 0, encryptedData.Length);
            }
        }
    }
}
