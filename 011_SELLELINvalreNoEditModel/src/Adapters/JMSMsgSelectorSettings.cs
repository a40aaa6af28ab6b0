/*
 * Holds the message selector settings for an endpoint: a correlation ID, a type string, two
 * disable flags and a list of application properties. It moves this data to and from a Selector
 * element. Import reads the four attributes and then builds one JMSAppSpecProp for each AppProp
 * child, and Export writes them back in the same shape. Clone copies the scalar settings and
 * rebuilds the property list from clones of each item, so the copy shares no list or property
 * objects with the original. Endpoints call Clone when copying their settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
 
namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class JMSMsgSelectorSettings: IXMLConvertable, ICloneable
    {
        #region members
        /// <summary>
        /// A public field rather than a property, because Clone replaces it with a fresh
        /// collection. Observers of the old collection see nothing from the clone.
        /// </summary>
        public ObservableCollection<JMSAppSpecProp> AppProps = new ObservableCollection<JMSAppSpecProp>();
        public string JMSCorrelationID { get; set; }
        public string JMSType { get; set; }
        public bool DisableJMSMessageID { get; set; }
        public bool DisableJMSTimestamp { get; set; }
        #endregion

        #region construction
        public JMSMsgSelectorSettings()
        {
            // A new selector starts with both flags set. The XML and four-argument constructors
            // take the flags from their input instead.
            this.DisableJMSMessageID = true;
            this.DisableJMSTimestamp = true;
        }

        public JMSMsgSelectorSettings(String correlationID, String type, bool disableMsgID, bool disableTimestamp)
        {
            this.JMSCorrelationID = correlationID;
            this.JMSType = type;
            this.DisableJMSMessageID = disableMsgID;
            this.DisableJMSTimestamp = disableTimestamp;
        }

        public JMSMsgSelectorSettings(XmlElement elem)
        {
            Import(elem);
        }
        #endregion

        #region IXMLConvertable Members
        public void Import(XmlElement elem)
        {
            this.JMSCorrelationID = elem.GetAttribute("JMSCorrelationID");
            this.JMSType = elem.GetAttribute("JMSType");
            // bool.Parse accepts "True" or "False" without regard to case, which covers what
            // Export writes. A missing attribute reads as empty and throws FormatException.
            this.DisableJMSMessageID = bool.Parse(elem.GetAttribute("DisableJMSMessageID"));
            this.DisableJMSTimestamp = bool.Parse(elem.GetAttribute("DisableJMSTimestamp"));
            // Properties are appended without clearing the list first, so calling Import a second
            // time on the same instance adds the properties again.
            foreach (XmlElement child in elem.SelectNodes("AppProp"))
            {
                JMSAppSpecProp ap = new JMSAppSpecProp(child);
                AppProps.Add(ap);
            }
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Selector");
            
            node.SetAttribute("JMSCorrelationID", this.JMSCorrelationID);
            node.SetAttribute("JMSType", this.JMSType);
            node.SetAttribute("DisableJMSMessageID", this.DisableJMSMessageID.ToString());
            node.SetAttribute("DisableJMSTimestamp", this.DisableJMSTimestamp.ToString());

            // Property elements are written in collection order after the four attributes, so
            // Import rebuilds them in the same order.
            foreach (JMSAppSpecProp sp in AppProps)
            {
                node.AppendChild(sp.Export(doc));
            }
            return node;
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone copies the strings and flags, but its AppProps would still point to
            // the original list. The next line replaces it before anything is added.
            JMSMsgSelectorSettings clone = (JMSMsgSelectorSettings)this.MemberwiseClone();
            clone.AppProps = new ObservableCollection<JMSAppSpecProp>();
            foreach (JMSAppSpecProp sp in this.AppProps)
                clone.AppProps.Add((JMSAppSpecProp)sp.Clone());
            return clone;
        }
        #endregion
    }
}
