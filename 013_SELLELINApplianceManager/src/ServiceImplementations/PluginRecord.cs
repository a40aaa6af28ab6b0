/*
 * Pairs a plugin version with a factory delegate and builds one plugin instance when constructed.
 * GeneratePlugin returns null when no factory was given.
 */
namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    using System;
    using SELLELIN.AppliancePluginLibrary.Plugin;

    internal class PluginRecord
    {
        public IPlugin1 Plugin { get; private set; }
        public readonly Version PluginVersion;
        private readonly Func<IPlugin1> m_pluginBuilder;

        public PluginRecord(Version version, Func<IPlugin1> builder)
        {
            PluginVersion = version;
            m_pluginBuilder = builder;
            Plugin = GeneratePlugin();
        }

        public PluginRecord(string version, Func<IPlugin1> builder)
        {
            // new Version throws on malformed text. For example, "1" fails because at least major
            // and minor parts are required.
            PluginVersion = new Version(version);
            m_pluginBuilder = builder;
            Plugin = GeneratePlugin();
            if (Plugin != null)
            {
                // Only this constructor copies PluginVersion onto the built plugin.
                Plugin.Version = PluginVersion;
            }
        }

        public IPlugin1 GeneratePlugin()
        {
            if(m_pluginBuilder != null)
            {
                // Each call builds a new instance but does not replace Plugin.
                return m_pluginBuilder.Invoke();
            }

            return null;
        }
    }
}
