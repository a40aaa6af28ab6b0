/*
 * Records a named call together with its argument values and any per-column result data, all
 * stored in one name-to-value dictionary. A DBNull from the database is turned into a plain null,
 * so logging and equality treat both the same way. CreateLogMessage and Equals both walk that
 * dictionary. The same file also holds the port setting for a REST web service, which is read from
 * and written to a RESTWebService XML element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    [Serializable()]
    public class PrototypeData
    {
        public String ProcName;
        /// <summary>
        /// Holds parameter values keyed by parameter name, and result columns keyed by column name
        /// as lists of row values.
        /// </summary>
        public Dictionary<String, Object> Values = new Dictionary<String, Object>();

        public PrototypeData() { }
        public PrototypeData(String procName)
        {
            this.ProcName = procName;
        }

        /// <summary>
        /// When two parameters share a name, the later one overwrites the earlier.
        /// </summary>
        public PrototypeData(String procName, IList<DbParameter> parms)
        {
            this.ProcName = procName;
            foreach (DbParameter param in parms)
            {
                if (param.Value is DBNull)
                    Values[param.ParameterName] = null;
                else
                    Values[param.ParameterName] = param.Value;
            }
        }
        /// <summary>
        /// Each result entry must hold a List&lt;Object&gt;, or the cast throws. DBNull items are
        /// replaced with null in place inside the caller's own list, and that same list is then
        /// stored. A column that has the same name as a parameter overwrites that parameter's
        /// value.
        /// </summary>
        public PrototypeData(String procName, IList<DbParameter> parms, Dictionary<String, Object> rsDataByName)
            : this(procName, parms)
        {
            foreach (KeyValuePair<String, Object> entry in rsDataByName)
            {
                List<Object> values = (List<Object>)entry.Value;
                for (int i = 0; i < values.Count; ++i)
                {
                    if (values[i] is DBNull)
                        values[i] = null;
                }
                Values[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Produces text of the form Proc(a=1 b=2 ), with a space after each pair and so one just
        /// before the closing parenthesis. Each value is rendered by Util.ConvertToString.
        /// </summary>
        public String CreateLogMessage(int maxLen)
        {
            StringBuilder sb = new StringBuilder(256);
            sb.Append(this.ProcName);
            sb.Append('(');
            foreach (String valName in Values.Keys)
            {
                sb.Append(valName).Append('=').Append(Util.ConvertToString(Values[valName])).Append(' ');
            }
            sb.Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Two instances are equal when their names match, they have the same number of keys, and
        /// each key exists in both with values that Object.Equals considers equal. Checking the
        /// counts first makes the one-way key loop enough.
        /// </summary>
        public override bool Equals(object obj)
        {
            PrototypeData other = obj as PrototypeData;
            if (other == null)
                return false;

            if (this.ProcName != other.ProcName)
                return false;

            if (this.Values.Count != other.Values.Count)
                return false;

            foreach (String key in this.Values.Keys)
            {
                Object myVal = this.Values[key];

                Object otherVal;
                if (!other.Values.TryGetValue(key, out otherVal))
                    return false;

                if (!Object.Equals(myVal, otherVal))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class RESTWebServiceSettings : IXMLExportable
    {
        public int Port;

        public RESTWebServiceSettings(int port)
        {
            Port = port;
        }

        /// <summary>
        /// Port stays 0 when the attribute is missing or empty. This mirrors Export, which leaves
        /// out a zero port.
        /// </summary>
        public RESTWebServiceSettings(XmlElement elem)
        {
            String port;
            port = elem.GetAttribute("Port");
            if (!String.IsNullOrEmpty(port))
                Port = int.Parse(port, CultureInfo.InvariantCulture);
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("RESTWebService");
            if (Port != 0)
                elem.SetAttribute("Port", Port.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }
    }

}
