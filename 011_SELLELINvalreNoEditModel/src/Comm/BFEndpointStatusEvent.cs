/*
 * Reports a change for the endpoint at a path. It carries an event type plus either a numeric
 * value or a new endpoint state, and all four fields round-trip through XML attributes. Each
 * constructor fills only the fields its case needs and leaves the others at their defaults.
 */
using System;
using System.Globalization;
using System.Xml;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class BFEndpointStatusEvent : Command
    {
        public EndpointEventType EventType;
        public string Path;
        public int Value;
        public EndpointState State;

        public BFEndpointStatusEvent(string path, EndpointEventType eventType)
        {
            this.Path = path;
            this.EventType = eventType;
        }

        public BFEndpointStatusEvent(string path, EndpointEventType eventType, int value)
        {
            this.Path = path;
            this.EventType = eventType;
            this.Value = value;
        }

        /// <summary>
        /// A state change always uses StateChanged. Value stays 0 and is still exported, as
        /// Value="0".
        /// </summary>
        public BFEndpointStatusEvent(string path, EndpointState state)
        {
            this.Path = path;
            this.EventType = EndpointEventType.StateChanged;
            this.State = state;
        }

        public BFEndpointStatusEvent(XmlElement elem) : base(elem)
        {
            this.Path = elem.GetAttribute("Path");
            this.EventType = (EndpointEventType)Enum.Parse(typeof(EndpointEventType), elem.GetAttribute("EventType"));
            this.Value = int.Parse(elem.GetAttribute("Value"), CultureInfo.InvariantCulture);
            string stateString = elem.GetAttribute("State");
            if (!string.IsNullOrEmpty(stateString))
            {
                this.State = (EndpointState)Enum.Parse(typeof(EndpointState), stateString);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "BFEndpointStatusEvent");
            elem.SetAttribute("Path", this.Path);
            elem.SetAttribute("EventType", this.EventType.ToString());
            elem.SetAttribute("Value", this.Value.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // State is written for every event type, even when it only holds its default. The XML
            // constructor skips an empty State attribute and then leaves State at its default.
            elem.SetAttribute("State", this.State.ToString());

            return elem;
        }
    }
}
