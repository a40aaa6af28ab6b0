/*
 * One network route: destination, mask, next hop, interface, metric, target and a persistence
 * flag. A metric given as "Default" is held as DefaultMetric true with Metric 0. In that case
 * Export omits the Metric attribute and the XML constructor skips it, so the value survives a
 * round trip. The XML constructor supplies defaults for attributes absent from older data. Equals,
 * GetHashCode and Clone let routes be compared and copied as values.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class NetworkRoute : SELLELIN.Tools.IXMLExportable, ICloneable
    {
        public string Dest { get; set; }
        public string Mask { get; set; }
        public string NextHop { get; set; }
        public string NetInterface { get; set; }
        public bool DefaultMetric { get; set; }
        public int Metric { get; set; }
        public string Target { get; set; }
        public bool Persistent;

        public NetworkRoute(string dest, string mask, string nextHop, string netInterface, string metric, string target, bool persistent)
        {
            this.Dest = dest;
            this.Mask = mask;
            this.NextHop = nextHop;
            this.NetInterface = netInterface;

            // Example: "Default" gives DefaultMetric true and Metric 0; "5" gives Metric 5. Any
            // other text goes to Int32.Parse in the current culture, which throws on non-numbers.
            if (metric == "Default")
            {
                DefaultMetric = true;
                Metric = 0;
            }
            else
            {
                Metric = Int32.Parse(metric);
            }

            this.Target = target;
            this.Persistent = persistent;
        }

        public NetworkRoute(IXmlElement elem)
        {
            Dest = elem.GetAttribute("Dest");
            Mask = elem.GetAttribute("Mask");
            NextHop = elem.GetAttribute("NextHop");
            NetInterface = elem.GetAttribute("Interface");

            // Missing or empty DefaultMetric means false, so a Metric attribute is then required.
            string defMetric = elem.GetAttribute("DefaultMetric");
            if (!String.IsNullOrEmpty(defMetric))
            {
                DefaultMetric = Boolean.Parse(defMetric);
            }
            else
            {
                DefaultMetric = false;
            }

            if (!DefaultMetric)
            {
                // Skipped for default routes, leaving Metric at 0 to match what the string
                // constructor sets.
                Metric = Int32.Parse(elem.GetAttribute("Metric"), System.Globalization.CultureInfo.InvariantCulture);
            }

            Target = elem.GetAttribute("Target");
            if (String.IsNullOrEmpty(Target))
            {
                // An absent or empty Target falls back to "host".
                Target = "host";
            }

            string persistRoute = elem.GetAttribute("Persistent");
            // Without the attribute, Persistent keeps its default of false.
            if (!String.IsNullOrEmpty(persistRoute))
            {
                Persistent = Boolean.Parse(persistRoute);
            }
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("Route");
            elem.SetAttribute("Dest", Dest);
            elem.SetAttribute("Mask", Mask);
            elem.SetAttribute("NextHop", NextHop);
            // The property NetInterface is stored under the attribute name "Interface", matching
            // the XML constructor.
            elem.SetAttribute("Interface", NetInterface);
            elem.SetAttribute("DefaultMetric", DefaultMetric.ToString());
            if (!DefaultMetric)
            {
                elem.SetAttribute("Metric", Metric.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
            }
            elem.SetAttribute("Target", Target);
            elem.SetAttribute("Persistent", Persistent.ToString());

            return elem;
        }

        public object Clone()
        {
            // A shallow copy; every member is a string or value type, so the clone shares nothing
            // mutable.
            return this.MemberwiseClone();
        }

        public override bool Equals(Object obj)
        {
            // The direct cast means only NetworkRoute arguments are compared; each of the eight
            // values must match.
            NetworkRoute r = (NetworkRoute)obj;
            return Dest == r.Dest && Mask == r.Mask && NextHop == r.NextHop &&
                NetInterface == r.NetInterface && DefaultMetric == r.DefaultMetric && Metric == r.Metric && Target == r.Target &&
                Persistent == r.Persistent;
        }

        public override int GetHashCode()
        {
            // Hash codes of the members are summed, with Metric added as its own value.
            // DefaultMetric is left out, but routes that are Equal still hash alike.
            return Dest.GetHashCode() + Mask.GetHashCode() + NextHop.GetHashCode() +
                NetInterface.GetHashCode() + Metric + Target.GetHashCode() + Persistent.GetHashCode();
        }

        public override string ToString()
        {
            // NextHop is labelled "Gateway", and "Default" is shown in place of the number for
            // default-metric routes.
            return "Dest: " + Dest + " Mask: " + Mask + " Gateway: " + NextHop + " Interface: " + NetInterface + " Metric: " +
                (DefaultMetric ? "Default": Metric.ToString()) + " Target: " + Target + " Persistent: " + Persistent;
        }
    }
}
