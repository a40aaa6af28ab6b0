/*
 * Checks that subnets written as Subnet elements under Settings/Network come back unchanged after
 * a save to disk and a reload. One subnet is in range form with a name and display flag, the other
 * in mask form. Each is exported into a fresh XmlDocument, saved to a uniquely named temp file,
 * loaded back, and rebuilt through the Subnet constructor that takes an XmlElement. The asserts
 * then compare the mode and both address strings.
 */
using System.IO;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using Xunit;

namespace Program.Tests.Manager
{
    /// <summary>
    /// Manager.xml: MainWindow.Window_Closing writes NetControl.Export's Settings/Network/Subnet elements;
    /// NetControl.Import rebuilds each subnet from its element.
    /// </summary>
    public class ManagerSettingsTests
    {
        [Fact]
        public void SubnetsSurviveSaveAndLoad()
        {
            ConfigObjectFactory factory = new ConfigObjectFactory();
            CommandFactory cmdFactory = new CommandFactory(factory);
            // The first subnet carries Name and DisplayName, so the round trip covers those fields
            // as well as the addresses.
            Subnet range = new Subnet(null, cmdFactory, factory) { Name = "lab", DisplayName = true };
            range.SetAddressRange("127.0.0.1", "127.0.0.20");
            Subnet mask = new Subnet(null, cmdFactory, factory);
            // In mask form, AddressString holds the mask and SecondAddressString holds the network
            // address, as the asserts on the reloaded copy show.
            mask.SetMaskSubnet("255.255.255.0", "127.0.3.0");

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, "yes"));
            XmlElement root = doc.CreateElement("Settings");
            doc.AppendChild(root);
            XmlElement network = doc.CreateElement("Network");
            network.AppendChild(range.Export(doc));
            network.AppendChild(mask.Export(doc));
            root.AppendChild(network);

            // A random file name keeps runs from colliding, and the finally block deletes the file
            // even when an assert fails.
            string file = Path.Combine(Path.GetTempPath(), "Manager-" + Path.GetRandomFileName() + ".xml");
            try
            {
                doc.Save(file);
                XmlDocument loaded = new XmlDocument();
                loaded.Load(file);

                // The path is relative to the document node, so it matches only Subnet elements
                // two levels under the Settings root. Their order follows the AppendChild order,
                // which is why subnets[0] is the range subnet.
                XmlNodeList subnets = loaded.SelectNodes("Settings/Network/Subnet");
                Assert.Equal(2, subnets.Count);

                Subnet first = new Subnet(null, (XmlElement)subnets[0], cmdFactory, factory);
                Assert.Equal("lab", first.Name);
                Assert.True(first.DisplayName);
                Assert.Equal(SubnetAddressMode.Range, first.AddressMode);
                Assert.Equal("127.0.0.1", first.AddressString);
                Assert.Equal("127.0.0.20", first.SecondAddressString);

                Subnet second = new Subnet(null, (XmlElement)subnets[1], cmdFactory, factory);
                Assert.Equal(SubnetAddressMode.Mask, second.AddressMode);
                Assert.Equal("255.255.255.0", second.AddressString);
                Assert.Equal("127.0.3.0", second.SecondAddressString);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
