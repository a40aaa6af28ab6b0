using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using Xunit;

namespace Program.Tests.ViewPaneLibrary
{
    /// <summary>
    /// The key list a pane's content saves with the layout identifies that content again on restore
    /// (ViewPane itself is WPF and is not run here).
    /// </summary>
    public class KeyContentUtilityTests
    {
        class Content : IKeyContent
        {
            public string[] Keys;
            public string[] GetKeyContent() { return Keys; }
        }

        [Fact]
        public void KeysSurviveExportAndImport()
        {
            var doc = new XmlDocument();
            var keys = new[] { "Project1", "Adapter 2", "Trigger" };

            XmlElement elem = KeyContentUtility.ExportKeyContent(doc, new Content { Keys = keys });
            doc.AppendChild(elem);
            var reread = new XmlDocument();
            reread.LoadXml(doc.OuterXml);
            string[] imported = KeyContentUtility.ImportKeyContent(reread.DocumentElement);

            Assert.Equal(KeyContentUtility.KEY_XML_NAME, reread.DocumentElement.Name);
            Assert.True(KeyContentUtility.CompareKeys(keys, imported));
            Assert.False(KeyContentUtility.CompareKeys(keys, new[] { "Project1", "Adapter 2" }));
            Assert.False(KeyContentUtility.CompareKeys(keys, null));
        }
    }
}
