/*
 * Tests Serializer, the XML settings store, against a temp file unique to each test instance.
 * Appliances are built by importing an XML element that carries host, name, type, version and
 * serial number. Assertions read through a new Serializer that loads the same file, so only what
 * reached the file counts. The tests cover replacing versus adding records within an identifier,
 * clearing records, starting from an empty file, and a good write after a failed one.
 */
using System;
using System.IO;
using System.Linq;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.Tools;
using Xunit;

namespace Program.Tests.ApplianceManager
{
    // Inside the namespace: the appliance stand-in's namespace `Appliance` would hide the class otherwise.
    using SELLELIN.ApplianceManager.ApplianceNamespace;

    /// <summary>
    /// The XML settings store of the Appliance Manager (013 Serializer): what Home saves is read back by a new store
    /// on the same file, as at the next start.
    /// </summary>
    public class SerializerTests : IDisposable
    {
        readonly string path = Path.Combine(Path.GetTempPath(), "appmgr-" + Guid.NewGuid().ToString("N") + ".xml");

        static Appliance SavedAppliance(string host, string name)
        {
            IXmlDocument doc = new XmlDocumentImpl();
            // string.Format puts host and name into single-quoted attributes, so a value holding a
            // quote would break the XML.
            doc.LoadXml(string.Format("<Appliance Host='{0}' Name='{1}' ApplianceType='eATM' ApplianceVersion='4.1.0' SerialNum='7' />", host, name));
            var appliance = new Appliance();
            appliance.Import(doc.DocumentElement);
            return appliance;
        }

        Serializer Reopened()
        {
            // A fresh store followed by Load, as at program start, so no state carries over from
            // the store that saved.
            var store = new Serializer(path);
            store.Load();
            return store;
        }

        [Fact]
        public void SavedAppliancesAreReadBackAfterARestart()
        {
            // SaveAll writes both appliances under "Home". The assertions expect them back in the
            // order they were saved.
            new Serializer(path).SaveAll("Home", SavedAppliance("127.0.0.1", "first"), SavedAppliance("127.0.0.2", "second"));

            var loaded = Reopened().LoadAll<Appliance>("Home").ToArray();

            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, loaded.Select(a => a.Host.ToString()));
            Assert.Equal(new[] { "first", "second" }, loaded.Select(a => a.Name));
            // The version comes back as a Version parsed from the '4.1.0' attribute.
            Assert.Equal(new Version(4, 1, 0), loaded[0].ApplianceVersion);
        }

        [Fact]
        public void SaveReplacesAndSaveAnotherAddsWithinOneIdentifier()
        {
            new Serializer(path).SaveAll("Home", SavedAppliance("127.0.0.1", "kept"));
            var store = Reopened();
            store.Save("Home", "Recent", SavedAppliance("127.0.0.2", "old"));
            // Save under the same identifier pair replaces, so "old" is gone. SaveAnother then
            // adds, so "new" and "another" remain, in that order.
            store.Save("Home", "Recent", SavedAppliance("127.0.0.3", "new"));
            store.SaveAnother("Home", "Recent", SavedAppliance("127.0.0.4", "another"));

            var reopened = Reopened();

            Assert.Equal(new[] { "new", "another" }, reopened.LoadAll<Appliance>("Home", "Recent").Select(a => a.Name));
            // The records under "Home" with "Recent" are kept apart from those under "Home" alone,
            // which still hold "kept".
            Assert.Equal("kept", reopened.Load<Appliance>("Home").Name);
        }

        [Fact]
        public void ClearedRecordsAreGoneAndLoadingThemFails()
        {
            var store = new Serializer(path);
            store.SaveAll("Home", SavedAppliance("127.0.0.1", "gone"));
            store.ClearRecords<Appliance>("Home");

            var reopened = Reopened();
            Appliance appliance;

            // After ClearRecords, Load throws NoSuchRecordException and TryLoad returns false.
            // LoadAll on an identifier never used gives an empty sequence rather than an error.
            Assert.Throws<NoSuchRecordException>(() => reopened.Load<Appliance>("Home"));
            Assert.False(reopened.TryLoad("Home", out appliance));
            Assert.Empty(reopened.LoadAll<Appliance>("Other"));
        }

        [Fact]
        public void AStoreLoadedFromAnEmptyFileSavesToIt()
        {
            // A zero-length file is loaded before the first save; the later save must still write
            // a readable store to it.
            File.WriteAllText(path, "");
            var store = Reopened();
            store.SaveAll("Home", SavedAppliance("127.0.0.1", "first"));

            Assert.Equal("first", Reopened().Load<Appliance>("Home").Name);
        }

        [Fact]
        public void AChangeAfterAFailedWriteIsStillSaved()
        {
            var store = new Serializer(path);
            // A directory at the file's path makes the first write throw. After the directory is
            // removed, the next SaveAll must write, and Reopened must read the newer record.
            Directory.CreateDirectory(path);
            Assert.ThrowsAny<Exception>(() => store.SaveAll("Home", SavedAppliance("127.0.0.1", "unwritten")));
            Directory.Delete(path);

            store.SaveAll("Home", SavedAppliance("127.0.0.2", "written"));

            Assert.Equal("written", Reopened().Load<Appliance>("Home").Name);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent.
            File.Delete(path);
        }
    }
}
