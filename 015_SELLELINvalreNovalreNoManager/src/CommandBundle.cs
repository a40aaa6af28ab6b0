using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Reads the description of an update or support bundle (*.sellelin) before it is sent to the
    /// appliance. A bundle is a zip archive; its entry Bundle.xml describes it:
    /// &lt;Bundle ProductCode="..." ProductName="..." EstimatedTime="seconds" ClearSFQs="true|false" /&gt;.
    /// A file that is not such an archive, or lacks an attribute, gives 0 / empty / zero time / false,
    /// which the callers treat as "no information": the appliance decides.
    /// </summary>
    public static class CommandBundle
    {
        public const string ManifestEntry = "Bundle.xml";

        /// <summary>
        /// The time the appliance needs to execute the bundle, or TimeSpan.Zero when unknown.
        /// </summary>
        public static TimeSpan GetEstimatedTime(string filename)
        {
            XmlElement manifest = ReadManifest(filename);
            double seconds;
            if (manifest != null && double.TryParse(manifest.GetAttribute("EstimatedTime"), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return TimeSpan.FromSeconds(seconds);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// The product code the bundle is made for (0 when it names none); productName receives
        /// the product's name.
        /// </summary>
        public static uint GetProductCode(string filename, ref string productName)
        {
            XmlElement manifest = ReadManifest(filename);
            uint code;
            if (manifest != null && uint.TryParse(manifest.GetAttribute("ProductCode"), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
            {
                productName = manifest.GetAttribute("ProductName");
                return code;
            }
            return 0;
        }

        /// <summary>
        /// True when executing the bundle requires all store-and-forward queues to be cleared.
        /// </summary>
        public static bool MustClearSFQs(string filename)
        {
            XmlElement manifest = ReadManifest(filename);
            bool clear;
            return manifest != null && bool.TryParse(manifest.GetAttribute("ClearSFQs"), out clear) && clear;
        }

        private static XmlElement ReadManifest(string filename)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(filename))
                {
                    ZipArchiveEntry entry = archive.GetEntry(ManifestEntry);
                    if (entry == null)
                        return null;
                    using (Stream s = entry.Open())
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(s);
                        return doc.DocumentElement;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is XmlException || ex is UnauthorizedAccessException || ex is NotSupportedException || ex is ArgumentException)
            {
                return null;
            }
        }
    }
}
