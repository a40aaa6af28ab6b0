/*
 * A DevInst that adds no state, built either under a parent object with no name argument or from
 * an XML element through a config-object factory.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.EditModel.HWModel
{
    public class LogixCPUModule : DevInst
    {
        #region Constructors

        public LogixCPUModule(HWObject parent) : base(parent)
        {
        }

        public LogixCPUModule(System.Xml.XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {
        }

        public void CreateVendorPath()
        {
        }
        #endregion

    }
}
