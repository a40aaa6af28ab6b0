using System.IO;
using System.Linq;
using SELLELIN;
using SELLELIN.Tools;
using Xunit;

namespace Program.Tests.Sellelin
{
    public class XmlWrapperTests
    {
        [Fact]
        public void DocumentBuiltThroughTheWrappersReadsBackAfterWritingOut()
        {
            IXmlDocument doc = new XmlDocumentImpl();
            IXmlElement root = doc.CreateElement("Settings");
            doc.AppendChild(root);
            IXmlElement profile = doc.CreateElement("Profile");
            profile.SetAttribute("Name", "smtp1");
            profile.AppendChild(doc.CreateCDataSection("a<b"));
            root.AppendChild(profile);
            IXmlElement other = doc.CreateElement("Profile");
            other.SetAttribute("Name", "smtp2");
            root.AppendChild(other);

            IXmlDocument read = new XmlDocumentImpl();
            read.Load(XmlUtility.CreateStreamFromXmlDoc(doc));

            IXmlElement readRoot = read.DocumentElement;
            Assert.Equal("Settings", readRoot.Name);
            Assert.Equal(2, readRoot.ChildNodes.Count);
            var names = readRoot.SelectNodes("Profile").Cast<IXmlElement>().Select(e => e.GetAttribute("Name"));
            Assert.Equal(new[] { "smtp1", "smtp2" }, names);
            IXmlNode cdata = readRoot.FirstChild.FirstChild;
            Assert.Equal(IXmlNodeType.CDATA, cdata.NodeType);
            Assert.Equal("a<b", cdata.Value);
            Assert.IsAssignableFrom<IXmlCDataSection>(cdata);
            Assert.Null(readRoot.LastChild.NextSibling);
        }

        [Fact]
        public void XmlToStringWritesIndentedContent()
        {
            IXmlDocument doc = new XmlDocumentImpl();
            doc.LoadXml("<A><B x=\"1\"/></A>");

            string text = XmlUtility.XmlToString(doc);

            Assert.Contains("<B x=\"1\" />", text);
            Assert.Contains("\n", text);
        }
    }
}
