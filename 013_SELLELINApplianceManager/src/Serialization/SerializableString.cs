/*
 * Wraps one string for XML. Export writes an element named by Name, which defaults to "String",
 * and puts the text in its Value attribute. Import reads that attribute back into Value and leaves
 * Name unchanged.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.Serialization
{
    internal class SerializableString : IXMLConvertable, IXMLExportable
    {
        public SerializableString()
        {
            Name = "String";
        }

        public string Name { get; set; }
        public string Value { get; set; }

        #region IXMLConvertable Members

        public void Import(IXmlElement elem)
        {
            Value = elem.GetAttribute("Value");
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            var elem = doc.CreateElement(Name);
            elem.SetAttribute("Value", Value);
            return elem;
        }

        #endregion
    }
}
