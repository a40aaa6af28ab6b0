/*
 * Tests the EditModel map engine in two ways. Single functoid types run directly through Execute
 * with hand-built input and static-parameter dictionaries. Small maps are wired by hand from
 * FunctoidEntry and MapEntry objects, whose names address ports as "entry.Port". The remaining
 * tests export and reload map entries, check that clones of maps and user functoids share no lists
 * with the original, and read back an exported system log line.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.LogObjects;
using Xunit;

namespace Program.Tests.EditModel
{
    /// <summary>
    /// Maps run their functoids through FunctoidEntry.GetValue, which hands each type its inputs
    /// and static parameters and reads the named output back.
    /// </summary>
    public class MapAndFunctoidTests
    {
        /// <summary>
        /// Collects the name and value pairs into the input dictionary, where a later pair with the
        /// same name replaces an earlier one. It then runs the type and picks the output named by
        /// output from what it returns.
        /// </summary>
        private static object Execute(IFunctoidType type, string output, Dictionary<string, string> staticParms, params (string, object)[] inputs)
        {
            var parms = new Dictionary<string, object>();
            foreach (var (name, value) in inputs)
                parms[name] = value;
            return type.Execute(parms, staticParms)[output];
        }

        /// <summary>
        /// Sets Parent before adding the entry to the map's Entries, so each connection made here
        /// belongs to the map it is added to.
        /// </summary>
        private static MapEntry Connect(Map map, string destName, DataType destType, string srcName, DataType srcType)
        {
            var entry = new MapEntry(destName, destType, srcName, srcType) { Parent = map };
            map.Entries.Add(entry);
            return entry;
        }

        [Fact]
        public void StringFunctoidsReturnWhatTheirDescriptionsPromise()
        {
            // The static Table parameter holds two entries, and input "5" is expected to come out
            // as "7".
            var table = new Dictionary<string, string> { { "Table", "A5=6, 5=7" } };
            Assert.Equal("7", Execute(new StrMapFunctoidType(), "Out", table, ("In", "5")));
            // Start 1 with Len 10 on "abc" gives "bc": a length that runs past the end is cut to
            // the characters left instead of failing.
            Assert.Equal("bc", Execute(new SubstringFunctoidType(), "Out", null, ("In", "abc"), ("Start", 1), ("Len", 10)));
        }

        [Fact]
        public void DateTimeUtcToInt64GivesSecondsSinceTheEpoch()
        {
            var stamp = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            // One day after the epoch, with zero hour and minute offsets, is 24 × 3600 = 86400
            // seconds, returned as a long.
            Assert.Equal(86400L, Execute(new DateTimeUtcToInt64FunctoidType(), "UTCEpochSecs", null,
                ("Timestamp", stamp), ("HrsOffset", 0), ("MinsOffset", 0)));
        }

        [Fact]
        public void SetBitSetsAndClearsTheBitOfTheCallersByte()
        {
            byte b = 0x0F;
            // The assertion relies on SetBit changing the caller's variable b. From 0x0F
            // (00001111), clearing bit 0 counted from the right gives 0x0E. Setting bit 0 counted
            // from the left then gives 10001110, which is 0x8E.
            b.SetBit(0, BinaryUtility.Origin.Right, false);
            b.SetBit(0, BinaryUtility.Origin.Left, true);
            Assert.Equal((byte)0x8E, b);
        }

        [Fact]
        public void AForeachOverAnEmptyArrayGivesAnEmptyArray()
        {
            var map = new Map(null, "Map1");
            foreach (string type in new[] { "STR_TO_ARRAY", "FOREACH_BEGIN", "TOUPPER", "FOREACH_END" })
                map.FunctoidEntries.Add(new FunctoidEntry(map, "F#" + type + "_1", type));
            var strings = new DataType(Config.BaseType.STRING, null, new int[] { 1 });
            // The STR_TO_ARRAY input gets the constant text '' instead of another entry's output.
            var text = new MapEntry("F#STR_TO_ARRAY_1.In", DataType.STRING, "''") { Parent = map };
            map.Entries.Add(text);
            // The array feeds FOREACH_BEGIN, each element goes through TOUPPER, and FOREACH_END
            // gathers the results into the array that Out reads.
            Connect(map, "F#FOREACH_BEGIN_1.Array", strings, "F#STR_TO_ARRAY_1.Out", new DataType(Config.BaseType.UINT8, null, 1));
            Connect(map, "F#TOUPPER_1.In", DataType.STRING, "F#FOREACH_BEGIN_1.Element", DataType.STRING);
            Connect(map, "F#FOREACH_END_1.Element", DataType.STRING, "F#TOUPPER_1.Out", DataType.STRING);
            MapEntry output = Connect(map, "Out", strings, "F#FOREACH_END_1.Array", strings);

            // Reading Out pulls the data back through the chain with an empty variable dictionary
            // and an empty stack of foreach frames. The result must be an empty List<object>, not
            // null.
            object result = output.GetData(new Dictionary<string, object>(), new Stack<ForeachFrame>(), null, null);

            Assert.Empty((List<object>)result);
        }

        [Fact]
        public void AMapEntryIsSavedAndReloadedAsItWasLastSet()
        {
            var doc = new XmlDocument();
            var entry = new MapEntry("Out", DataType.INT32, "In", DataType.INT32);
            // An entry connected from source to destination, exported and then reloaded into a new
            // map, comes back with both indexes at 0.
            MapEntry reloaded = new MapEntry(new Map(null, "Map1"), new ConfigObjectFactory(), entry.Export(doc));
            Assert.Equal(0, reloaded.SrcIndex);
            Assert.Equal(0, reloaded.DestIndex);

            var constant = new MapEntry("Out", DataType.INT32, "5");
            // Turning the constant into a connection afterwards must export only the source:
            // SrcName is written and ConstVal is left out.
            constant.ConstString = null;
            constant.SrcName = "In";
            constant.SrcType = DataType.INT32;
            XmlElement saved = constant.Export(doc);
            Assert.Equal("In", saved.GetAttribute("SrcName"));
            Assert.False(saved.HasAttribute("ConstVal"));
        }

        [Fact]
        public void ACloneOfAMapHasItsOwnFunctoids()
        {
            var map = new Map(null, "Map1");
            map.FunctoidEntries.Add(new FunctoidEntry(map, "F#TOUPPER_1", "TOUPPER") { Index = 2 });

            var clone = (Map)map.Clone();
            // Changing and adding entries on the clone must leave the original's single entry with
            // Index 2. The clone's copied entry must name the clone as its Parent.
            clone.FunctoidEntries[0].Index = 3;
            clone.FunctoidEntries.Add(new FunctoidEntry(clone, "F#TOLOWER_1", "TOLOWER"));

            Assert.Single(map.FunctoidEntries);
            Assert.Equal(2, map.FunctoidEntries[0].Index);
            Assert.Same(clone, clone.FunctoidEntries[0].Parent);
        }

        [Fact]
        public void ACloneOfAUserFunctoidHasItsOwnMapAndSchema()
        {
            var functoid = new UserFunctoid("F1");
            functoid.Inputs.Add(new FunctoidParm("A", DataType.STRING));
            // UpdateSchema builds the input schema from Inputs, so the one input A gives one
            // schema entry.
            functoid.UpdateSchema();

            var clone = (UserFunctoid)functoid.Clone();
            clone.map.Entries.Add(new MapEntry("Out", DataType.STRING, "A", DataType.STRING) { Parent = clone.map });
            // The clone's map and input schema are changed in opposite ways. The original must
            // still have an empty map and its one schema entry.
            clone.inputSchema.Entries.Clear();

            Assert.Empty(functoid.map.Entries);
            Assert.Single(functoid.inputSchema.Entries);
        }

        [Fact]
        public void AnExportedSystemLogLineReadsBackTheSame()
        {
            var entry = new SystemLogEntry(new[] { "2024-01-02 03:04:05,678 [12] 7 WARN  - Disk low" });

            // Export turns the parsed entry back into a log line, and parsing that line again must
            // give the same ID 7 and level WARN.
            var again = new SystemLogEntry(new[] { entry.Export() });

            Assert.Equal(7, again.ID);
            Assert.Equal(LogSettings.Levels.WARN, again.Level);
        }
    }
}
