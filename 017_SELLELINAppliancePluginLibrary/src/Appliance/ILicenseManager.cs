using System.ComponentModel;

using SELLELIN.AppliancePluginLibrary.Plugin;


namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Interface for accessing and modifying appliance license options
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// License information for appliance
        /// </summary>
        SELLELIN.valreNo.CommBase.LicenseInfo Info { get; }

        /// <summary>
        /// Open the license interface to upload a new license
        /// </summary>
        void HandleLicenseExpiration();

        /// <summary>
        /// Present any license agreements to accept
        /// </summary>
        void HandleLicenseAgreements();

        /// <summary>
        /// Present any license agreements to accept
        /// </summary>
        void HandleLicenseAgreements(SELLELIN.valreNo.CommBase.LicenseInfo info);
    }

}
