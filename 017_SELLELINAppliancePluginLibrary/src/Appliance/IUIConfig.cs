using SELLELIN.AppliancePluginLibrary.Plugin;


namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Interface for controlling the viewing of the appliance configuration.
    /// </summary>
    public interface IUIConfig
    {
        /// <summary>
        /// Appliance whose configuration is being viewed.
        /// </summary>
        IAppliance Appliance { get; set; }
    }

}
