/*
 * Event command carrying an integer id, a message and a level string, serialized as attributes
 * beside the base command's own. The id is written and parsed in invariant culture; the message
 * and level are copied as they are.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class NeedsAttentionEvent : Command
    {
        public int eventId;
        public string Message;
        public string Level;

        public NeedsAttentionEvent(int eventId, string msg, string level)
            : base()
        {
            this.eventId = eventId;
            this.Message = msg;
            this.Level = level;
        }

        public NeedsAttentionEvent(IXmlElement elem)
            : base(elem)
        {
            // Int32.Parse throws if EventId is missing or not an integer.
            eventId = Int32.Parse(elem.GetAttribute("EventId"), System.Globalization.CultureInfo.InvariantCulture);
            Message = elem.GetAttribute("Message");
            Level = elem.GetAttribute("Level");
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "NeedsAttentionEvent");
            elem.SetAttribute("EventId", eventId.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Message", Message);
            elem.SetAttribute("Level", Level);
            return elem;
        }

        /// <summary>
        /// Permits every user and does not consult the security provider.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return true;
        }
    }
}
