/*
 * Holds a license's fields (version, hardware identity, product code, expiry, validity flags and
 * named options) and moves them between memory, XML and an encrypted file. Save exports to XML,
 * signs the document with sellelinKey and then encrypts it with moduleKey. Load reverses this,
 * decrypting with moduleKey and accepting the result only if the signature verifies against
 * sellelinKey. The XML constructor and Export use the same attribute names and invariant-culture
 * numbers, so a license round-trips. The JSON and Init methods fill the object with fixed hardware
 * values instead of reading a license file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class LicenseInfo : IXMLExportable, ICloneable
    {
        public const string RTLicense = "Runtime";

        public int Version;
        public string HWSerialNum;
        public string OriginalHWData;
        public string HWData;
        public int ProductCode;
        /// <summary>
        /// An absent expiry, or one that cannot be parsed from JSON, is held as DateTime.MaxValue.
        /// </summary>
        public DateTime ExpirationTime;
        public bool IsValid;
        public bool HWMatches;
        /// <summary>
        /// Option names map to values; the JSON and Init methods store the text "license installed"
        /// as the value.
        /// </summary>
        public Dictionary<string, string> Options = new Dictionary<string, string>();

        public LicenseInfo()
        {
        }

        public LicenseInfo(IXmlElement elem)
        {
            Version = Int32.Parse(elem.GetAttribute("Version"), NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);

            string strIsValid = elem.GetAttribute("IsValid");
            if (String.IsNullOrEmpty(strIsValid))
            {
                // Expire date is set to value.
                // For backward compatibility, regard license as valid
                // when IsValid is not set.
                IsValid = true;
            }
            else
            {
                IsValid = Boolean.Parse(elem.GetAttribute("IsValid"));
            }

            HWData = elem.GetAttribute("HWData");
            ProductCode = Int32.Parse(elem.GetAttribute("ProductCode"), NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
            // Unlike IsValid, HWMatches has no default: Boolean.Parse throws when the attribute is
            // missing or is not True or False.
            HWMatches = Boolean.Parse(elem.GetAttribute("HWMatches"));
            HWSerialNum = elem.GetAttribute("HWSerialNum");
            OriginalHWData = elem.GetAttribute("OriginalHWData");

            // ExpirationTime is read as raw DateTime ticks, the same form Export writes; an empty
            // attribute means DateTime.MaxValue.
            string strExpireTime = elem.GetAttribute("ExpirationTime");
            if (!String.IsNullOrEmpty(strExpireTime))
            {
                ExpirationTime = new DateTime(Int64.Parse(strExpireTime, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat));
            }
            else
            {
                ExpirationTime = DateTime.MaxValue;
            }

            IXmlNodeList OptionNodeList = elem.SelectNodes("Option");
            foreach (IXmlElement OptionNode in OptionNodeList)
            {
                string Name = OptionNode.GetAttribute("Name");
                string Value = OptionNode.GetAttribute("Value");

                // Indexer assignment means a repeated Option name keeps the last value instead of
                // throwing.
                Options[Name] = Value;
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("LicenseInfo");
            elem.SetAttribute("Version", Version.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // Boolean.ToString writes True or False, which Boolean.Parse in the constructor reads
            // back.
            elem.SetAttribute("IsValid", IsValid.ToString());
            elem.SetAttribute("HWData", HWData);
            elem.SetAttribute("HWSerialNum", HWSerialNum);
            elem.SetAttribute("ProductCode", ProductCode.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("HWMatches", HWMatches.ToString());
            elem.SetAttribute("ExpirationTime", ExpirationTime.Ticks.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("OriginalHWData", OriginalHWData);

            foreach (string name in Options.Keys)
            {
                IXmlElement OptionElem = doc.CreateElement("Option");
                OptionElem.SetAttribute("Name", name);
                OptionElem.SetAttribute("Value", Options[name]);
                elem.AppendChild(OptionElem);
            }

            return elem;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream and hands off to the stream overload.
        /// </summary>
        public static LicenseInfo Load(byte[] licenseData, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
        {
            return Load(new MemoryStream(licenseData), moduleKey, sellelinKey);
        }

        public static LicenseInfo Load(string licenseFile, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
        {
            FileStream inStream = null;
            // This check sits outside the try, so a missing private key surfaces as this exception
            // without the wrapper below.
            if (moduleKey.PublicOnly)
            {
                throw new Exception("Can't load license - key missing");
            }

            try
            {
                // Read the file
                inStream = new FileStream(licenseFile, FileMode.Open);
                return Load(inStream, moduleKey, sellelinKey);
            }
            catch (Exception e)
            {
                // Errors from the stream overload are already wrapped, so they arrive here wrapped
                // a second time.
                throw new Exception("Exception while loading license", e);
            }
            finally
            {
                if (inStream != null)
                {
                    try
                    {
                        inStream.Close();
                    }
                    catch (Exception e)
                    {
                        // An exception thrown here in finally replaces whatever the try block was
                        // returning or throwing.
                        throw new Exception("Exception closing file", e);
                    }
                }
            }
        }

        public static LicenseInfo Load(Stream inStream, RSACryptoServiceProvider moduleKey, RSACryptoServiceProvider sellelinKey)
        {
            // Decrypting needs moduleKey's private part, so a key holding only the public part is
            // refused.
            if (moduleKey.PublicOnly)
            {
                throw new Exception("Can't load license - key missing");
            }

            // Decrypt it into XML
            try
            {
                // Then decrypt it
                IXmlDocument doc = CryptoUtility.DecryptXML(inStream, moduleKey);

                // Is the signature valid?
                if (doc.VerifySignature(sellelinKey))
                {
                    // Then take the xml and load the license
                    return new LicenseInfo((IXmlElement)doc.FirstChild);
                }
                else
                {
                    // It is not valid
                    throw new Exception("License signature invalid");
                }
            }
            catch (Exception e)
            {
                // The signature failure thrown inside the try is caught here too, so callers see
                // it as the inner exception.
                throw new Exception("Exception while loading license", e);
            }
        }

        public void Save(string filename, RSACryptoServiceProvider sellelinKey, RSACryptoServiceProvider moduleKey)
        {
            // Signing needs the private part of sellelinKey, so a public-only key is refused
            // before the file is opened.
            if (sellelinKey.PublicOnly)
            {
                throw new Exception("Can't save license - key missing");
            }

            // FileMode.Create replaces any existing file of that name.
            using (FileStream outStream = new FileStream(filename, FileMode.Create))
            {
                IXmlDocument doc = new XmlDocumentImpl();
                // The exported LicenseInfo element becomes the document root, which Load later
                // reads back as FirstChild.
                doc.AppendChild(Export(doc));

                // First sign it
                doc.SignXml(sellelinKey);

                // Then encrypt it
                byte[] encryptedXml = CryptoUtility.EncryptXML(doc, moduleKey);

                // Then write to file
                outStream.Write(encryptedXml, 0, encryptedXml.Length);
            }
        }

        /// <summary>
        /// Compares version, the hardware fields, product code, expiry and every option name and
        /// value; IsValid and HWMatches are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            LicenseInfo otherLicense = obj as LicenseInfo;
            if (otherLicense == null)
            {
                return false;
            }

            if (Version != otherLicense.Version)
            {
                return false;
            }
            if (HWData != otherLicense.HWData)
            {
                return false;
            }
            if (HWSerialNum != otherLicense.HWSerialNum)
            {
                return false;
            }
            if (ProductCode != otherLicense.ProductCode)
            {
                return false;
            }
            if (ExpirationTime != otherLicense.ExpirationTime)
            {
                return false;
            }
            if (OriginalHWData != otherLicense.OriginalHWData)
            {
                return false;
            }
            // Equal counts, plus every key of this license found with the same value in the other,
            // mean both dictionaries hold the same pairs.
            if (Options.Count != otherLicense.Options.Count)
            {
                return false;
            }

            foreach (string name in Options.Keys)
            {
                string optionValue;

                if (!otherLicense.Options.TryGetValue(name, out optionValue))
                {
                    return false;
                }
                if (Options[name] != optionValue)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Sums the hash codes of several fields; a null HWData, OriginalHWData or HWSerialNum
            // makes this throw a NullReferenceException.
            return Version.GetHashCode() +
                HWData.GetHashCode() +
                ExpirationTime.GetHashCode() +
                OriginalHWData.GetHashCode() +
                Options.GetHashCode() + HWSerialNum.GetHashCode();
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so the copy shares the same Options dictionary with this
            // instance.
            return MemberwiseClone();
        }

        /// <summary>
        /// Overwrites every field except Options, where it adds or replaces two entries and leaves
        /// any others in place.
        /// </summary>
        public void InitDummyLicense()
        {
            // Default license info for linux version, since linux version doesn't check license.
            Version = 3;
            IsValid = true;
            HWData = "101534300033";
            ProductCode = 102;
            HWMatches = true;
            HWSerialNum = "69578";
            OriginalHWData = "101534300033";
            ExpirationTime = DateTime.MaxValue;
            Options["EtherNet/IP"] = "license installed";
            Options["Control Logix Rack"] = "license installed";
        }

        /// <summary>
        /// Adds or replaces one option and leaves every other field as it is, so it can be combined
        /// with InitDummyLicense.
        /// </summary>
        public void InitOPCServerLicense()
        {
            Options["OPC Server"] = "license installed";
        }

        public void InitOPCClientLicense()
        {
            Options["OPC Client"] = "license installed";
        }

        /// <summary>
        /// Walks the text object by object: each call handles the next {...} and returns the
        /// position after its closing brace, until no further object is found.
        /// </summary>
        public void AddLicenseOptionsFromJSON(string strJSON)
        {
            int offset = 0;

            for (; ; )
            {
                offset = GetNextLicenseOptionFromJSON(offset, strJSON);
                if (offset == -1)
                {
                    break;
                }
            }
        }

        private int GetNextLicenseOptionFromJSON(int startPos, string strJSON)
        {
            // Only braces are searched for, so text outside an object, such as array brackets or
            // commas, is ignored.
            startPos = strJSON.IndexOf('{', startPos);
            if (startPos == -1)
            {
                return -1;
            }

            // The object ends at the first closing brace after its opening brace.
            int endPos = strJSON.IndexOf('}', startPos);
            if (endPos == -1)
            {
                return -1;
            }

            // ok, we found an object, which has some license info in it
            String objectText = strJSON.Substring(startPos, endPos - startPos + 1);
            string strName = "";
            string strExpiration = "";

            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            // The object is deserialized as string keys to string values; only license-id and
            // expiration are used, and other keys are ignored.
            Dictionary<string, string> keyValuePairs = jsSerializer.Deserialize<Dictionary<string, string>>(objectText);
            foreach (KeyValuePair<string, string> kvp in keyValuePairs)
            {
                // NOTE.  This is very crude, but it's only being used by the Linux 
                // version since it uses the real license gui that the device 
                // software uses.
                if (kvp.Key == "license-id")
                {
                    strName = kvp.Value;
                }
                else if (kvp.Key == "expiration")
                {
                    strExpiration = kvp.Value;
                }
            }
            // The same fixed hardware values as InitDummyLicense are set for every object parsed.
            Version = 3;
            IsValid = true;
            HWData = "101534300033";
            ProductCode = 102;
            HWMatches = true;
            HWSerialNum = "69578";
            OriginalHWData = "101534300033";

            // Turning T and Z into spaces leaves the date and time separated by a space before
            // Convert.ToDateTime parses it with the current culture. Each object overwrites
            // ExpirationTime, so the last object's expiry is the one kept.
            strExpiration = strExpiration.Replace('T', ' ');
            strExpiration = strExpiration.Replace('Z', ' ');
            try
            {
                if (!String.IsNullOrEmpty(strExpiration))
                {
                    ExpirationTime = Convert.ToDateTime(strExpiration);
                }
                else
                {
                    ExpirationTime = DateTime.MaxValue;
                }
            }
            catch (Exception )
            {
                // An expiry that cannot be parsed falls back to no expiry rather than failing the
                // whole import.
                ExpirationTime = DateTime.MaxValue;
            }

            // If the object had no license-id, the option is stored under an empty name.
            Options[strName] = "license installed";

            // The next search starts just past this object's closing brace.
            return endPos + 1;
        }
    }
}
