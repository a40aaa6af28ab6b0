/*
 * Request that carries one piece of a file upload: a file name, an offset, a byte block and a
 * size. The bytes are sent in the XML as Base64 text, and running the command needs the ADMIN
 * permission.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class UploadFileCommand : Command
    {
        public String Filename;
        public int Offset;
        public Byte[] Data;
        /// <summary>
        /// Carried as its own attribute, separate from Data.Length.
        /// </summary>
        public int Size;

        public override string URL
        {
            get { return "/runtime/appliance/uploadfile"; }
        }

        public override int HTTPMethod
        {
            get { return 2; }
        }

        public UploadFileCommand(string filename, int offset, byte[] data, int size)
        {
            this.Filename = filename;
            this.Offset = offset;
            this.Data = data;
            this.Size = size;
        }

        public UploadFileCommand(IXmlElement elem)
            :base(elem)
        {
            this.Filename = elem.GetAttribute("Filename");
            // Numbers are parsed with the invariant culture to match Export; missing or
            // non-numeric attributes throw.
            this.Offset = int.Parse(elem.GetAttribute("Offset"),
                                    System.Globalization.CultureInfo.InvariantCulture);
            // Base64 keeps arbitrary bytes valid as attribute text; for example, bytes 0x01 0x02
            // 0x03 become "AQID". Convert.FromBase64String throws on malformed text.
            this.Data = Convert.FromBase64String(elem.GetAttribute("Data"));
            this.Size = int.Parse(elem.GetAttribute("Size"),
                                  System.Globalization.CultureInfo.InvariantCulture);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "UploadFileCommand");
            elem.SetAttribute("Filename", this.Filename);
            elem.SetAttribute("Offset", this.Offset.ToString(
                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            // A null Data array makes ToBase64String throw.
            elem.SetAttribute("Data", Convert.ToBase64String(this.Data));
            elem.SetAttribute("Size", this.Size.ToString(
                    System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider,
                                                              ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
