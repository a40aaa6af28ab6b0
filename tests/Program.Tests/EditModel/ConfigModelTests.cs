/*
 * Exercises the edit model's configuration objects: saving to and loading from XML through
 * ConfigObjectFactory, cloning, map references and constants, message generation and licence
 * signing. Load parses an XML string and builds a Config from its root element, and Save exports a
 * Config into a fresh document and returns its text. Most tests chain the two to show that what
 * one writes the other reads back. Each test builds its own objects, so no state passes between
 * tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using Xunit;

namespace Program.Tests.EditModel
{
    public class ConfigModelTests
    {
        /// <summary>
        /// The root element of the given XML becomes the Config; the tests pass a TSConfig element
        /// carrying startup state, name and version attributes.
        /// </summary>
        private static Config Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return new Config(doc.DocumentElement, new ConfigObjectFactory());
        }

        /// <summary>
        /// Returns the whole exported document as one string, which is what the round-trip tests
        /// compare.
        /// </summary>
        private static string Save(Config config)
        {
            var doc = new XmlDocument();
            config.Export(doc);
            return doc.OuterXml;
        }

        [Fact]
        public void ProjectBuiltThroughTheFactoryComesBackFromItsXmlIntact()
        {
            Config config = Load("<TSConfig StartupState=\"Halted\" _CfgName=\"Plant\" _ScnrVer=\"1\" _ConfigVersion=\"7\" />");
            var project = new Project("Line1");
            config.AddProject(project);
            var adapter = new TCPAdapter(project, "Tcp1", "127.0.0.1", 5000);
            project.AddAdapter(adapter);
            var endpoint = new TCPEndpoint(adapter) { Name = "Out1" };
            adapter.AddEndpoint(endpoint);
            adapter.AddTrigger(new TCPTrigger(adapter) { Name = "In1" });
            project.AddSchema(new AsciiSchema("Msg", ','));
            var map = new Map(project, "Map1");
            map.Entries.Add(new MapEntry("Out", DataType.STRING, "In", DataType.STRING));
            project.AddMap(map);
            // The message path holds the map's and the endpoint's paths as strings; the assertion
            // below expects the endpoint's to read \Line1\Tcp1\Out1, that is project, adapter and
            // endpoint names.
            project.AddMessagePath(new MessagePath(project, "Path1", map.Path, endpoint.Path, new Operation("Send", "Send")));

            // Saving, loading and saving again gives the text after one full round trip; comparing
            // it with a further save shows the XML is stable from then on, not only readable.
            string first = Save(Load(Save(config)));
            Config reloaded = Load(first);

            Assert.Equal(first, Save(reloaded));
            Project p = reloaded.Projects["Line1"];
            Adapter a = p.Adapters["Tcp1"];
            // Getting back TCPAdapter, TCPTrigger, TCPEndpoint and AsciiSchema shows the factory
            // rebuilds the concrete classes from the saved XML.
            Assert.IsType<TCPAdapter>(a);
            Assert.IsType<TCPTrigger>(a.Triggers["In1"]);
            Assert.IsType<TCPEndpoint>(a.Endpoints["Out1"]);
            Assert.IsType<AsciiSchema>(p.Schemas["Msg"]);
            Assert.Equal("In", p.Maps["Map1"].Entries[0].SrcName);
            Assert.Equal(@"\Line1\Tcp1\Out1", p.MessagePaths["Path1"].DestEndpointPath);
        }

        [Fact]
        public void MqttCertificateSettingsSurviveASaveAndANewAdapterSavesBeforeItsHostIsSet()
        {
            Config config = Load("<TSConfig StartupState=\"Halted\" _CfgName=\"Plant\" _ScnrVer=\"1\" _ConfigVersion=\"7\" />");
            var project = new Project("Line1");
            config.AddProject(project);
            project.AddAdapter(new MqttAdapter(project, "Broker") { HostStr = "broker.local" });
            var doc = new XmlDocument();
            doc.LoadXml(Save(config));
            // The saved adapter element is found by its Type attribute and given certificate
            // settings directly in the XML, so only load and save can carry them into the second
            // document.
            var saved = (XmlElement)doc.SelectSingleNode("//*[@Type='MqttAdapter']");
            saved.SetAttribute("CACertPath", "certs/ca.pem");
            saved.SetAttribute("ClientPath", "certs/client.pem");
            saved.SetAttribute("ClientKeyPassword", "c2VjcmV0");

            Config reloaded = Load(doc.OuterXml);
            Project p = reloaded.Projects["Line1"];
            // This adapter never gets a HostStr, so the save below must succeed for an adapter
            // whose host was never set.
            p.AddAdapter(new MqttAdapter(p, "New"));
            doc.LoadXml(Save(reloaded));

            // The first adapter is picked out by its host, since both adapters now share the Type
            // attribute.
            var broker = (XmlElement)doc.SelectSingleNode("//*[@Type='MqttAdapter' and @Host='broker.local']");
            Assert.Equal("certs/ca.pem", broker.GetAttribute("CACertPath"));
            Assert.Equal("certs/client.pem", broker.GetAttribute("ClientPath"));
            Assert.Equal("c2VjcmV0", broker.GetAttribute("ClientKeyPassword"));
            // Two MqttAdapter elements show the hostless adapter was written as well.
            Assert.Equal(2, doc.SelectNodes("//*[@Type='MqttAdapter']").Count);
        }

        [Fact]
        public void AnEmbeddedXmlSchemaOfAMapEntryComesBackFromItsXml()
        {
            Config config = Load("<TSConfig StartupState=\"Halted\" _CfgName=\"Plant\" _ScnrVer=\"1\" _ConfigVersion=\"7\" />");
            var project = new Project("Line1");
            config.AddProject(project);
            var map = new Map(project, "Map1");
            // An XML DataType with AUTO_XML_SCHEMA carries its UI schema inside the map entry;
            // after the reload the entry still has it, and the saved text contains UISchema.
            var orderType = new DataType(Config.BaseType.XML, DataType.AUTO_XML_SCHEMA) { XmlSchema = new UIRootXMLSchema(project, "Order") };
            map.Entries.Add(new MapEntry("Out", orderType, "In", DataType.STRING));
            project.AddMap(map);

            Config reloaded = Load(Save(config));

            Assert.NotNull(reloaded.Projects["Line1"].Maps["Map1"].Entries[0].DestType.XmlSchema);
            Assert.Contains("UISchema", Save(reloaded));
        }

        [Fact]
        public void ACloneOfAnAdapterKeepsItsOwnListOfTriggersAndEndpoints()
        {
            var adapter = new TCPAdapter(new Project("Line1"), "Tcp1", "127.0.0.1", 5000);
            adapter.AddTrigger(new TCPTrigger(adapter) { Name = "In1" });
            adapter.AddEndpoint(new TCPEndpoint(adapter) { Name = "Out1" });

            // The endpoint added to the clone appears only in the clone's list, while the original
            // still lists In1 and Out1, so the two do not share one collection; triggers are
            // listed before endpoints.
            var copy = (Adapter)adapter.Clone();
            copy.AddEndpoint(new TCPEndpoint(copy) { Name = "Out2" });

            Assert.Equal(new[] { "In1", "Out1", "Out2" }, copy.TriggersAndEndpoints.Select(o => o.Name));
            Assert.Equal(new[] { "In1", "Out1" }, adapter.TriggersAndEndpoints.Select(o => o.Name));
        }

        [Fact]
        public void AnEventTriggerRefusesATypedIdOutOfRangeButLoadsAndCopiesAStoredOne()
        {
            var adapter = new AutomationAdapter(new Project("Line1"), "Automation");
            var trigger = new PLCTrigger(adapter, "Ev", TriggerType.Event, System.TimeSpan.FromSeconds(1), null, TriggerCondition.NEVER, null);
            // Setting MsgInstID in code checks the value: 5000 raises FormatException while 2000
            // is accepted.
            Assert.Throws<System.FormatException>(() => trigger.MsgInstID = 5000);
            trigger.MsgInstID = 2000;
            Assert.Equal(2000, trigger.MsgInstID);

            XmlElement saved = trigger.Export(new XmlDocument());
            // Writing 5000 into the saved InstId attribute avoids that check, and both loading
            // from XML and cloning keep the out-of-range value.
            saved.SetAttribute("InstId", "5000");
            var stored = new PLCTrigger(adapter, saved, new ConfigObjectFactory());
            Assert.Equal(5000, stored.MsgInstID);
            Assert.Equal(5000, ((PLCTrigger)stored.Clone()).MsgInstID);
        }

        [Fact]
        public void RenamingADeviceOrAStructTagRewritesTheMapReferencesToIt()
        {
            var map = new Map(null, "Map1");
            map.Entries.Add(new MapEntry("Out", DataType.INT32, @"Dev1\Recipe.Speed", DataType.INT32));
            // Dev10\Recipe begins with the text Dev1, so this entry checks that renaming Dev1
            // leaves it alone.
            map.Entries.Add(new MapEntry("Other", DataType.INT32, @"Dev10\Recipe", DataType.INT32));

            Assert.True(map.CheckForDeviceUsed("Dev1"));
            Assert.True(map.CheckForTagUsed(@"Dev1\Recipe", false));
            // Dev1\Recipe is only used through its member Speed; the check finds it with the flag
            // false and does not with the flag true.
            Assert.False(map.CheckForTagUsed(@"Dev1\Recipe", true));

            // Renaming the tag keeps the member part, so Dev1\Recipe.Speed becomes
            // Dev1\Batch.Speed.
            Assert.True(map.RenameSrcSchemaMapEntries(@"Dev1\Recipe", @"Dev1\Batch", false, true));
            Assert.Equal(@"Dev1\Batch.Speed", map.Entries[0].SrcName);

            // Renaming the device replaces only the device segment: Dev1\Batch.Speed becomes
            // Press\Batch.Speed, while Dev10\Recipe stays unchanged.
            Assert.True(map.ChangeElementNames("Dev1", "Press"));
            Assert.Equal(@"Press\Batch.Speed", map.Entries[0].SrcName);
            Assert.Equal(@"Dev10\Recipe", map.Entries[1].SrcName);
        }

        [Fact]
        public void AMapConstantIsReadAndConvertedToItsDestinationType()
        {
            var frames = new Stack<ForeachFrame>();
            var context = new Dictionary<string, object>();

            // Constants are converted by destination type: bare 42 becomes the int 42, quoted '42'
            // becomes the string 42 without quotes, and 2.5 becomes a float.
            Assert.Equal(42, new MapEntry("Count", DataType.INT32, "42").GetData(context, frames, null, null));
            Assert.Equal("42", new MapEntry("Text", DataType.STRING, "'42'").GetData(context, frames, null, null));
            Assert.Equal(2.5f, new MapEntry("Level", DataType.FLOAT32, "2.5").GetData(context, frames, null, null));
        }

        [Fact]
        public void ATagGroupBuiltForAMessagePathKeepsItsTagsWhenSavedAndLoaded()
        {
            var group = new TagGroup("Status") { FromSchemaElement = true };
            group.Entries.Add(new MbrTag(@"Dev1\Count", 0));
            group.Entries.Add(new MbrTag(@"Dev1\Errors", 4));

            // CreateSchema turns the exported element back into the matching schema class, a
            // TagGroup here, and the tags keep their order.
            var reloaded = (TagGroup)new ConfigObjectFactory().CreateSchema(group.Export(new XmlDocument()));

            Assert.Equal(new[] { @"Dev1\Count", @"Dev1\Errors" }, reloaded.Entries.Select(e => e.Name));
        }

        [Fact]
        public void ASnoopCaptureWithAConnectionEntryIsSavedAndLoaded()
        {
            // After the reload only the event type and the last argument, read back as ConnId 7,
            // are checked.
            var entry = new SnoopEntry(SnoopEntry.EventType.ConnectionReceived, 3, System.DateTime.Now, 7);

            var reloaded = new SnoopEntry(entry.Export(new XmlDocument()));

            Assert.Equal(SnoopEntry.EventType.ConnectionReceived, reloaded.Type);
            Assert.Equal(7, reloaded.ConnId);
        }

        [Fact]
        public void AZippedXmlMessageKeepsTextOutsideAsciiInItsElement()
        {
            // With ZipDocument set, the message data is a byte array holding a gzip stream of the
            // document.
            var schema = new XMLSchema("Order") { ZipDocument = true, EmptyDoc = new XmlDocument() };
            schema.EmptyDoc.LoadXml("<Order><Name /></Order>");
            schema.Entries.Add(new XMLSchemaEntry(@"Order\Name", DataType.STRING));
            var map = new Map(null, "ToOrder");
            // The constant holds letters outside ASCII; reading the decompressed bytes as UTF-8
            // must give them back unchanged inside the Name element.
            map.Entries.Add(new MapEntry(@"Order\Name", DataType.STRING, "'Zo\u00eb M\u00fcller'"));

            List<string> errors;
            BFDocument message = schema.GetDocument(null, new BFDocument(""), map, new Dictionary<string, object>(), out errors);

            Assert.Empty(errors);
            using (var gzip = new System.IO.Compression.GZipStream(new MemoryStream((byte[])message.Data), System.IO.Compression.CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, System.Text.Encoding.UTF8))
                Assert.Equal("<Order><Name>Zo\u00eb M\u00fcller</Name></Order>", reader.ReadToEnd());
        }

        [Fact]
        public void ALicenceSignedWithAnotherKeyIsRefused()
        {
            // Three separate 1024-bit keys: the licence is saved with the first two and loaded
            // with moduleKey and otherKey, so one of the keys Load expects does not match.
            var sellelinKey = new RSACryptoServiceProvider(1024);
            var moduleKey = new RSACryptoServiceProvider(1024);
            var otherKey = new RSACryptoServiceProvider(1024);
            var licence = new LicenseInfo();
            licence.Options["ControlLogix"] = "license installed";
            string file = Path.GetTempFileName();
            try
            {
                licence.Save(file, sellelinKey, moduleKey);

                using (var stream = File.OpenRead(file))
                    Assert.Throws<System.Exception>(() => LicenseInfo.Load(stream, moduleKey, otherKey));
            }
            finally
            {
                // The temp file is deleted whether or not the assertion passes.
                File.Delete(file);
            }
        }
    }
}
