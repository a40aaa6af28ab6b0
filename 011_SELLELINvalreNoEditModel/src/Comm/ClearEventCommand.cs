/*
 * Represents a request to drop recorded events, either all of them or only those with the listed
 * integer ids, in a form that travels as XML. The element constructor reads a ClearAll attribute
 * and one EventId child per id. Export writes the same shapes back, with Type set to
 * ClearEventCommand, so CommandFactory can rebuild an equal command. Only the global RUN right
 * lets a user send it, and running it locally just answers Failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using System.Globalization;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class ClearEventCommand : Command
    {
        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public bool ClearAllEvents;
        /// <summary>
        /// Starts as an empty list so the element constructor can append to it; the other
        /// constructor replaces it with the caller's list, which may be null.
        /// </summary>
        public IList<int> EventIds = new List<int>();

        public ClearEventCommand(bool clearAllEvents, IList<int> eventIds)
        {
            ClearAllEvents = clearAllEvents;
            // Keeps the caller's list reference, so later changes by the caller show up in what
            // Export writes.
            EventIds = eventIds;
        }

        public ClearEventCommand(XmlElement elem) : base(elem)
        {
            // ClearAll must be present: an absent attribute reads as an empty string, and
            // bool.Parse then throws FormatException.
            ClearAllEvents = bool.Parse(elem.GetAttribute("ClearAll"));
            foreach (XmlElement evElem in elem.SelectNodes("EventId"))
            {
                // Each EventId child adds one id in document order, so Value="42" yields 42;
                // duplicate ids are kept.
                EventIds.Add(int.Parse(evElem.GetAttribute("Value"), CultureInfo.InvariantCulture));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ClearEventCommand");
            elem.SetAttribute("ClearAll", ClearAllEvents.ToString());
            // A null list from the first constructor is exported as ClearAll alone, with no
            // EventId children.
            if (EventIds != null)
            {
                foreach (int id in EventIds)
                {
                    XmlElement evElem = doc.CreateElement("EventId");
                    evElem.SetAttribute("Value", id.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    elem.AppendChild(evElem);
                }
            }
            return elem;
        }

        public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
        {
            // Only the global RUN right is checked, whichever events are listed.
            return provider.CheckPermission(username, Security.Permission.RUN.Name);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Ideally, this should never be called because this type of command always runs on the Monitor/Master version (in its command queue).
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
