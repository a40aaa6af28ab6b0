/*
 * Drives MassUpdateUtils' two file checks on temp files. Each check returns success and reports
 * its first problem through an out string. The asserts pin the exact messages a caller would show.
 */
using System;
using System.IO;
using MassUpdateTool;
using Xunit;

namespace Program.Tests.MassUpdate
{
    /// <summary>
    /// The two file checks of the Mass Update Tool (its buttons run them on the chosen files).
    /// </summary>
    public class MassUpdateUtilsTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which is then filled. Each test deletes the files
        /// it made.
        /// </summary>
        static string WriteTemp(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void CsvNeedsFourFieldsAndAnIPv4AddressPerLine()
        {
            string error;
            // The first line is a header. The last data line has empty version, user and password
            // fields and still passes, so here only the field count and the address are checked.
            string good = WriteTemp("ip,version,user,password\n127.0.0.1,4.1,admin,admin\n127.0.0.2,,,\n");
            Assert.True(MassUpdateUtils.ValidateCSVFile(good, out error));
            Assert.Equal("", error);

            string badAddress = WriteTemp("ip,version,user,password\n127.0.0.1,4.1,admin,admin\n300.1.2.3,4.1,admin,admin\n");
            Assert.False(MassUpdateUtils.ValidateCSVFile(badAddress, out error));
            // 300 is outside an octet's 0 to 255 range, so the second data line is refused and its
            // address appears in the message.
            Assert.Equal("Invalid IPv4 address: 300.1.2.3", error);

            string shortLine = WriteTemp("ip,version,user,password\n127.0.0.1,4.1\n");
            Assert.False(MassUpdateUtils.ValidateCSVFile(shortLine, out error));
            Assert.StartsWith("Invalid CSV entry: 127.0.0.1.", error);

            // A path that does not exist comes back as a false result with an exception message
            // rather than a throw.
            Assert.False(MassUpdateUtils.ValidateCSVFile(good + ".missing", out error));
            Assert.StartsWith("Exception occurred while verifying CSV file", error);
            foreach (string file in new[] { good, badAddress, shortLine })
                File.Delete(file);
        }

        [Fact]
        public void ConfigurationFileIsRefusedWithoutTheChecksumKey()
        {
            // checksum.dat (the key the signature is checked with) is not shipped: every file is refused
            Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "checksum.dat"));
            string error;
            string unsigned = WriteTemp("<Config Version=\"1\"><Project Name=\"P1\" /></Config>");
            Assert.False(MassUpdateUtils.VerifyXMLFile(unsigned, out error));
            // With no key file present, even a well-formed file is refused with the missing-key
            // message.
            Assert.Equal("The SELLELIN encryption key file is missing.", error);

            string broken = WriteTemp("<Config");
            // Even without the key file, malformed XML is reported as a parse error rather than
            // the missing-key message.
            Assert.False(MassUpdateUtils.VerifyXMLFile(broken, out error));
            Assert.Equal("Error parsing the XML.", error);
            File.Delete(unsigned);
            File.Delete(broken);
        }
    }
}
