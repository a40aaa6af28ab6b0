/*
 * Wraps a parsed XmlDocument's root in IXmlElement and navigates children, attributes and a CDATA
 * node through it. It then edits through the wrapper and checks that the underlying XmlDocument
 * changed.
 */
using System.Linq;
using System.Xml;
using SELLELIN;
using SELLELIN.Tools;
using Xunit;

namespace Program.Tests.Sellelin
{
    public class XmlWrapperTests
    {
        [Fact]
        public void WrappedElementsNavigateEditAndWriteBack()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<Settings><Profile Name=\"smtp1\"><![CDATA[a<b]]></Profile><Profile Name=\"smtp2\"/></Settings>");

            var root = (IXmlElement)XmlNodeTypeHelper.Wrap(xml.DocumentElement);
            Assert.Equal(2, root.ChildNodes.Count);
            var names = root.SelectNodes("Profile").Cast<IXmlElement>().Select(e => e.GetAttribute("Name"));
            Assert.Equal(new[] { "smtp1", "smtp2" }, names);
            IXmlNode cdata = root.FirstChild.FirstChild;
            Assert.Equal(IXmlNodeType.CDATA, cdata.NodeType);
            // The CDATA value comes back unescaped.
            Assert.Equal("a<b", cdata.Value);
            Assert.Equal("smtp2", root.LastChild.Attributes.GetNamedItem("Name").Value);
            Assert.Null(root.LastChild.NextSibling);

            IXmlElement added = root.OwnerDocument.CreateElement("Profile");
            added.SetAttribute("Name", "smtp3");
            root.InsertAfter(added, root.FirstChild);
            // After the insert, the last child is smtp2, so removing it leaves smtp3 as the final
            // child.
            root.RemoveChild(root.LastChild);

            // Edits made through the wrapper show up in the original XmlDocument's OuterXml.
            Assert.Equal("<Settings><Profile Name=\"smtp1\"><![CDATA[a<b]]></Profile><Profile Name=\"smtp3\" /></Settings>", xml.OuterXml);
            Assert.Contains("<Profile Name=\"smtp3\" />", XmlUtility.XmlToString(root.OwnerDocument));
        }
    }
}
