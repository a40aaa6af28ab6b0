namespace SELLELIN.AppliancePluginLibrary.Plugin
{

    /// <summary>
    /// Indicates to the client how to provide configuration for the Plugin
    /// </summary>
    public enum ConfigurationMode
    {
        /// <summary>
        /// WebOnly means the appliance is configured through its web interface, and None means it
        /// has no configuration.
        /// </summary>
        WebOnly,
        Integrated,
        None,
        RemoteDesktop
    }
}
