using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This command is used to clear events
    /// </summary>
    public class ClearEventCommand : Command
    {

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        /// <summary>
        /// When true, EventIds may be empty.
        /// </summary>
        public bool ClearAllEvents;
        /// <summary>
        /// The constructor that takes a list replaces this with the caller's list, which may be
        /// null; Export skips a null list.
        /// </summary>
        public IList<int> EventIds = new List<int>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clearAllEvents">true if all events are being cleared</param>
        /// <param name="eventIds">List of id of events being cleared</param>
        public ClearEventCommand(bool clearAllEvents, IList<int> eventIds)
        {
            this.ClearAllEvents = clearAllEvents; 
            this.EventIds = eventIds;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public ClearEventCommand(IXmlElement elem)
            : base(elem)
        {
            // A missing or non-boolean ClearAll attribute makes parsing throw.
            this.ClearAllEvents = bool.Parse(elem.GetAttribute("ClearAll"));

            IXmlNodeList eventList = (IXmlNodeList)elem.SelectNodes("EventId");
            foreach (IXmlElement evtElem in eventList)
            {
                // Ids are parsed with the invariant culture, to match the format Export writes.
                EventIds.Add(int.Parse(evtElem.GetAttribute("Value"), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ClearEventCommand");
            elem.SetAttribute("ClearAll", ClearAllEvents.ToString());

            if (EventIds != null)
            {
                IXmlElement eventElem;
                foreach (int id in EventIds)
                {
                    eventElem = doc.CreateElement("EventId");
                    eventElem.SetAttribute("Value", id.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    elem.AppendChild(eventElem);
                }
            }

            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Clearing needs RUN permission.
            return provider.CheckPermission(username, Permission.RUN.Name);
        }
    }
}
