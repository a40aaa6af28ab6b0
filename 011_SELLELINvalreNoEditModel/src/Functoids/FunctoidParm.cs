/*
 * Describes the parameters of a functoid. FunctoidParm is a named, typed input or output that can
 * be built from XML, exported to XML and cloned. StaticParm is a named configuration string with a
 * description and an optional default, used for values such as the AES key settings.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class FunctoidParm : IXMLExportable, ICloneable
    {
        public string Name;
        public DataType Type;
        /// <summary>
        /// False unless set. The ADD and MUL inputs set it to true, and their Execute then receives
        /// a List&lt;object&gt; under that name instead of a single value.
        /// </summary>
        public bool AllowMultiple;

        public FunctoidParm(string name, DataType type)
        {
            Name = name;
            Type = type;
        }

        public FunctoidParm(string name, DataType type, bool allowMultiple)
        {
            Name = name;
            Type = type;
            AllowMultiple = allowMultiple;
        }

        /// <summary>
        /// GetAttribute returns an empty string when an attribute is missing, and bool.Parse then
        /// throws FormatException. Export writes "True" or "False", which reads back correctly.
        /// </summary>
        public FunctoidParm(XmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            AllowMultiple = bool.Parse(elem.GetAttribute("AllowMultiple"));
            Type = new DataType(elem);
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("FunctoidParm");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("AllowMultiple", AllowMultiple.ToString());
            Type.SetAttributes(elem);
            return elem;
        }

        public object Clone()
        {
            // MemberwiseClone copies Name and AllowMultiple. Type is then replaced with its own
            // Clone, so the copy does not share the DataType instance, and a null Type throws
            // NullReferenceException.
            FunctoidParm theClone = (FunctoidParm)this.MemberwiseClone();
            theClone.Type = (DataType)this.Type.Clone();
            return theClone;
        }
    }

    /// <summary>
    /// A configuration setting shown with a name, a description text and a default; the
    /// two-argument constructor leaves the default null.
    /// </summary>
    public class StaticParm
    {
        public string Name;
        public string Desc;
        public string DefaultValue;

        public StaticParm(string name, string desc)
            : this(name, desc, null)
        {
        }

        public StaticParm(string name, string desc, string defaultValue)
        {
            Name = name;
            Desc = desc;
            DefaultValue = defaultValue;
        }
    }
}
