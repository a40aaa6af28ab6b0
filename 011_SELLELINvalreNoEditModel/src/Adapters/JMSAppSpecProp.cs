/*
 * Represents one named, typed application property inside a message selector, and raises
 * PropertyChanged when edited through its properties. Import and CopySettings assign through the
 * property setters, so they raise one notification per field. The three-argument constructor
 * writes the fields directly and raises none. Export writes an AppProp element with the same
 * attribute names that Import reads.
 */
using System;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Xml;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JMSAppSpecProp : IXMLConvertable, ICloneable, INotifyPropertyChanged
    {
        #region members
        public event PropertyChangedEventHandler PropertyChanged;

        private string name; public string Name { get { return name; } set { name = value; OnPropertyChanged(); } }
        /// <summary>
        /// STRING is the type used when the parameterless constructor is chosen.
        /// </summary>
        private JMSPropType type = JMSPropType.STRING; public JMSPropType PropType { get { return type; } set { type = value; OnPropertyChanged(); } }
        private string value; public string Value { get { return this.value; } set { this.value = value; OnPropertyChanged(); } }
        #endregion

        #region construction
        public JMSAppSpecProp() 
        {
        }

        public JMSAppSpecProp(string n, JMSPropType t, string v)
        {
            this.name = n;
            this.type = t;
            this.value = v;
        }

        public JMSAppSpecProp(XmlElement elem)
        {
            Import(elem);
        }
        #endregion

        #region methods

        /// <summary>
        /// CallerMemberName supplies the calling property's name. A call from the Name setter, for
        /// example, reports "Name", so listeners learn which field changed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region IXMLConvertable Members
        public void Import(XmlElement elem)
        {
            this.Name = elem.GetAttribute("Name");
            // Enum.Parse is case-sensitive here and throws on a missing or unknown type name. A
            // missing Name or Value simply becomes an empty string.
            this.PropType = (JMSPropType)Enum.Parse(typeof(JMSPropType), elem.GetAttribute("Type"));
            this.Value = elem.GetAttribute("Value");
        }

        public XmlElement Export(XmlDocument doc)
        {
            // The element name AppProp is what the selector's Import searches for when it rebuilds
            // its property list.
            XmlElement node = doc.CreateElement("AppProp");

            node.SetAttribute("Name", Name);
            node.SetAttribute("Type", PropType.ToString());
            node.SetAttribute("Value", Value);

            return node;
        }
        #endregion


        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies the three fields and also the event's delegate field, so the
            // copy starts out notifying the same subscribers as the original.
            return MemberwiseClone();
        }
        #endregion

        #region methods
        /// <summary>
        /// Goes through the setters, so it raises three PropertyChanged events.
        /// </summary>
        public void CopySettings(JMSAppSpecProp other)
        {
            this.Name = other.name;
            this.PropType = other.type;
            this.Value = other.value;
        }
        #endregion
    }
}
