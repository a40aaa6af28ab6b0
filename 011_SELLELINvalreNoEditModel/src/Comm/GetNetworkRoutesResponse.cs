/*
 * Carries a default gateway, a list of interface names and two lists of network routes, and
 * converts them to and from XML. Each interface becomes an Interface child with a Value attribute.
 * Routes are appended through NetworkRoute.Export, active ones first. On reading, each Route child
 * is sorted into PersistentRoutes or ActiveRoutes by its Persistent flag, not by its position.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Response to GetNetworkRoutesCommand command.
    /// </summary>
    public class GetNetworkRoutesResponse : CommandResponse
    {
        public string DefaultGateway;
        /// <summary>
        /// The initializers give the XML constructor empty lists to add to; the field constructor
        /// replaces them with the caller's own list objects, so later changes to those lists also
        /// show here.
        /// </summary>
        public List<string> Interfaces = new List<string>();
        public List<NetworkRoute> ActiveRoutes = new List<NetworkRoute>();
        public List<NetworkRoute> PersistentRoutes = new List<NetworkRoute>();

        public GetNetworkRoutesResponse(int cmdId, string defaultGateway, List<string> interfaces,
            List<NetworkRoute> activeRoutes, List<NetworkRoute> persistentRoutes)
            : base(cmdId, CommandStatus.GotNetworkRoutes)
        {
            this.DefaultGateway = defaultGateway;
            this.Interfaces = interfaces;
            this.ActiveRoutes = activeRoutes;
            this.PersistentRoutes = persistentRoutes;
        }

        public GetNetworkRoutesResponse(XmlElement elem)
            : base(elem)
        {
            this.DefaultGateway = elem.GetAttribute("DefaultGateway");

            XmlNodeList interfaceNodeList = elem.SelectNodes("Interface");
            foreach (XmlElement e in interfaceNodeList)
            {
                this.Interfaces.Add(e.GetAttribute("Value"));
            }

            // Only Route children are read; a route whose Persistent flag disagrees with the list
            // it was exported from ends up in the other list.
            XmlNodeList routeNodeList = elem.SelectNodes("Route");
            foreach (XmlElement e in routeNodeList)
            {
                NetworkRoute route = new NetworkRoute(e);
                if (route.Persistent)
                {
                    this.PersistentRoutes.Add(route);
                }
                else
                {
                    this.ActiveRoutes.Add(route);
                }
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetNetworkRoutesResponse");
            elem.SetAttribute("DefaultGateway", this.DefaultGateway);
            foreach (string interfaceStr in this.Interfaces)
            {
                XmlElement interfaceElem = doc.CreateElement("Interface");
                interfaceElem.SetAttribute("Value", interfaceStr);
                elem.AppendChild(interfaceElem);
            }

            foreach (NetworkRoute route in ActiveRoutes)
            {
                elem.AppendChild(route.Export(doc));
            }

            foreach (NetworkRoute route in PersistentRoutes)
            {
                elem.AppendChild(route.Export(doc));
            }

            return elem;
        }
    }
}
