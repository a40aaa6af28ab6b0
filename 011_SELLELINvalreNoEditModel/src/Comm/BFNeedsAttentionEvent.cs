/*
 * Carries an event id, a message and a level string, written to and read from the EventId, Message
 * and Level attributes.
 */
using System;
using System.Globalization;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class BFNeedsAttentionEvent : Command
    {
        public int eventId;

        public string Message;

        /// <summary>
        /// Free text; nothing limits it to a set of values.
        /// </summary>
        public string Level;

        public BFNeedsAttentionEvent(int eventId, string msg, string level)
        {
            this.eventId = eventId;
            this.Message = msg;
            this.Level = level;
        }

        public BFNeedsAttentionEvent(XmlElement elem) : base(elem)
        {
            // Uses the invariant culture to match Export. A missing EventId attribute reads as an
            // empty string, so int.Parse throws.
            this.eventId = int.Parse(elem.GetAttribute("EventId"), CultureInfo.InvariantCulture);
            this.Message = elem.GetAttribute("Message");
            this.Level = elem.GetAttribute("Level");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "BFNeedsAttentionEvent");
            elem.SetAttribute("EventId", this.eventId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Message", this.Message);
            elem.SetAttribute("Level", this.Level);
            return elem;
        }
    }
}
