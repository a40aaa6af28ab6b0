using System.IO;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.Licensing
{
    /// <summary>
    /// This object represents a piece of text as a title and a file location
    /// relative to either the platform or the plugin tree.
    /// </summary>
    public class LegalAgreement
    {
        /// <summary>
        /// Describes where the agreement is located, either in the platform
        /// tree or in the plugin tree.
        /// </summary>
        public enum AgreementLocation
        {
            PLATFORM,
            PLUGIN,
        }

        /// <summary>
        /// Initializes a new LegalAgreement object.
        /// </summary>
        /// <param name="title">Name of the text to be used when displayed as a link.</param>
        /// <param name="relativePath">Path to the text file, relative to the agreement's location.</param>
        /// <param name="location">Location that agreement is that can influence how the text is handled.</param>
        public LegalAgreement(string title, string relativePath, AgreementLocation location)
        {
            Title = title;
            RelativePath = relativePath;
            Location = location;
        }

        /// <summary>
        /// Gets the title of the agreement to be displayed as a link.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the location of this agreement file.
        /// </summary>
        public string RelativePath { get; private set; }

        /// <summary>
        /// Gets the location where this agreement exists.
        /// </summary>
        public AgreementLocation Location { get; private set; }

        /// <summary>
        /// Gets the text of this agreement.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        ///   Reads the text of this agreement from the platform or plugin tree.
        /// </summary>
        /// <param name = "platformPath">Path to the location of the platform base.</param>
        /// <param name = "pluginPath">Path to the location of the plugin root.</param>
        public void Load(string platformPath, string pluginPath)
        {
            // A location other than PLATFORM or PLUGIN leaves Text unchanged. File read errors
            // propagate to the caller.
            switch(Location)
            {
                case AgreementLocation.PLATFORM:
                    // Path.Combine returns RelativePath unchanged if it is rooted, ignoring the
                    // base path.
                    Text = File.ReadAllText(Path.Combine(platformPath, RelativePath));
                    break;

                case AgreementLocation.PLUGIN:
                    Text = File.ReadAllText(Path.Combine(pluginPath, RelativePath));
                    break;
            }
        }
    }
}
