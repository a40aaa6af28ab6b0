/*
 * Response carrying network routing data: a default gateway, interface names, and routes split
 * into active and persistent lists. Export writes the interfaces as Interface children and both
 * route lists under the same element. On reading, every Route child goes into one list or the
 * other by its Persistent value, so the split depends on NetworkRoute keeping that flag.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class GetNetworkRoutesResponse:CommandResponse
    {
        public string DefaultGateway;
        public List<string> Interfaces = new List<string>();
        public List<NetworkRoute> ActiveRoutes = new List<NetworkRoute>();
        public List<NetworkRoute> PersistentRoutes = new List<NetworkRoute>();

        /// <summary>
        /// Stores the caller's list objects themselves in place of the empty defaults. They must
        /// not be null, because Export enumerates all three.
        /// </summary>
        public GetNetworkRoutesResponse(int cmdId, string defaultGateway,
                                        List<string> interfaces, List<NetworkRoute> activeRoutes, List<NetworkRoute> persistentRoutes):
            base(cmdId, CommandStatus.GotNetworkRoutes)
        {
            DefaultGateway = defaultGateway;
            this.Interfaces = interfaces;
            ActiveRoutes = activeRoutes;
            PersistentRoutes = persistentRoutes;
        }

        public GetNetworkRoutesResponse(IXmlElement elem):
            base(elem)
        {
            DefaultGateway = elem.GetAttribute("DefaultGateway");

            // Interface names are read from the Value attribute of each Interface child, in
            // document order.
            IXmlNodeList nl = elem.SelectNodes("Interface");
            foreach(IXmlElement intElem in nl)
            {
                Interfaces.Add(intElem.GetAttribute("Value"));
            }
            nl = elem.SelectNodes("Route");
            foreach(IXmlElement routeElem in nl)
            {
                NetworkRoute route = new NetworkRoute(routeElem);
                if (route.Persistent)
                    PersistentRoutes.Add(route);
                else
                    ActiveRoutes.Add(route);
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "GetNetworkRoutesResponse");
            elem.SetAttribute("DefaultGateway", DefaultGateway);
            foreach (string i in Interfaces)
            {
                IXmlElement intElem = doc.CreateElement("Interface");
                intElem.SetAttribute("Value", i);
                elem.AppendChild(intElem);
            }
            foreach (NetworkRoute r in ActiveRoutes)
            {
                elem.AppendChild(r.Export(doc));
            }
            foreach (NetworkRoute r in PersistentRoutes)
            {
                elem.AppendChild(r.Export(doc));
            }
            return elem;
        }
    }
}
