/*
 * A DrvInst that adds no behaviour, built either from a name alone or from an XML element through
 * a config-object factory.
 */
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;


namespace SELLELIN.valreNo.EditModel.HWModel
{
    public class GenericDriver : DrvInst
    {
        #region Constructors
        public GenericDriver(string name) : base(name)
        {
        }

        public GenericDriver(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {
        }
        #endregion
    }
}
