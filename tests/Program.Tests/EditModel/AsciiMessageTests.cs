/*
 * Checks that a fixed-length ASCII message built from a map, under a culture that writes decimals
 * with a comma, holds the expected characters and reads back to the mapped values.
 * FixedLengthSchema builds a three-field schema and returns the copy loaded back from its exported
 * XML, so the test runs on the loaded form. The test then swaps the thread culture, generates the
 * message and restores the old culture in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using Xunit;

namespace Program.Tests.EditModel
{
    public class AsciiMessageTests
    {
        /// <summary>A fixed-length schema as the config holds it: built, saved and loaded back.</summary>
        private static AsciiSchema FixedLengthSchema()
        {
            var schema = new AsciiSchema("Msg", AsciiSchemaType.FixedLength);
            // The expected data below shows the layout: Count in characters 0 to 3 padded with
            // '0', Level in the next eight padded with spaces and two implied decimals, and When
            // in the last twelve in yyyyMMddHHmm.
            schema.Entries.Add(new AsciiSchemaEntry("Count", DataType.INT32, false, '0', null, false, 0, null, null, 0, 4, 0));
            schema.Entries.Add(new AsciiSchemaEntry("Level", DataType.FLOAT64, false, ' ', null, true, 2, null, null, 4, 8, 0));
            schema.Entries.Add(new AsciiSchemaEntry("When", DataType.DATETIME, true, ' ', null, false, 0, null, "yyyyMMddHHmm", 12, 12, 0));
            var doc = new XmlDocument();
            return new AsciiSchema(new ConfigObjectFactory(), schema.Export(doc));
        }

        [Fact]
        public void AFixedLengthMessageWrittenOnACommaCultureMachineIsReadBackWithItsValues()
        {
            AsciiSchema schema = FixedLengthSchema();
            var map = new Map(null, "ToMsg");
            map.Entries.Add(new MapEntry("Count", DataType.INT32, "0"));
            map.Entries.Add(new MapEntry("Level", DataType.FLOAT64, "-123.45"));
            map.Entries.Add(new MapEntry("When", DataType.DATETIME, "'2024-03-05 17:30'"));

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes -123.45 as -123,45, so the test fails if writing or reading the Level
            // field depends on the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                List<string> errors;
                BFDocument message = schema.GetDocument(null, new BFDocument(""), map, new Dictionary<string, object>(), out errors);

                Assert.Empty(errors);
                // Traced: 0 becomes 0000, -123.45 with two implied decimals becomes -12345 padded
                // on the left to eight characters, and the date becomes 202403051730.
                Assert.Equal("0000  -12345202403051730", message.Data);
                Assert.Equal(0, schema.Entries["Count"].GetData(message));
                Assert.Equal(-123.45, (double)schema.Entries["Level"].GetData(message), 6);
                Assert.Equal(new DateTime(2024, 3, 5, 17, 30, 0), schema.Entries["When"].GetData(message));
            }
            finally
            {
                // Restores the thread's culture even when an assertion fails, so later tests on
                // the thread are unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
