using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Underlying data structure for a variety of object types, requires a configuration
    /// </summary>
    public interface IDataModel
    {
        /// <summary>
        /// Configuration that the model's data is built on.
        /// </summary>
        ConfigBase Config { get; }

    }
}
