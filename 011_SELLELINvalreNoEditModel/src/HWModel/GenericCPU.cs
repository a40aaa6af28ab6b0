/*
 * A DevInst that adds no behaviour, built either under a parent with a name or from an XML element
 * through a config-object factory.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;


namespace SELLELIN.valreNo.EditModel.HWModel
{
    public class GenericCPU : DevInst
    {
        #region Constructors
        public GenericCPU(HWObject parent, string name) : base(parent, name)
        {
        }

        public GenericCPU(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {
        }
        #endregion
    }
}
