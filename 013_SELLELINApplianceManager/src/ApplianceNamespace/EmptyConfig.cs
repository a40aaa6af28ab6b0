using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    /// <summary>
    /// Defines an empty configuration-- technically not missing though as this is a valid state for some appliances.
    /// </summary>
    public class EmptyConfig : ConfigBase, IUIConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appliance"></param>
        public EmptyConfig(IAppliance appliance)
        {
            this.Appliance = appliance;
        }

        #region IUIConfig implementation
        public IAppliance Appliance { get; set; }
        #endregion

        #region ConfigBase Overrides
        /// <summary>
        /// An empty configuration never permits a system change.
        /// </summary>
        public override bool CanApplySystemChange()
        {
            return false;
        }

        /// <summary>
        /// An empty configuration exports as a configuration element with nothing in it.
        /// </summary>
        public override IXmlElement Export(IXmlDocument doc)
        {
            return doc.CreateElement("TSConfig");
        }
        #endregion
    }
}
