using System.Data.Odbc;
using System.Text; 
using System.Collections.Generic;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System.Linq;

namespace SELLELIN.valreNo.EditModel
{
    [global::System.Serializable()]
    public class DBData
    {
        public string SqlCommandStr;
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public DBData()
        {

        }

        public string CreateLogMessage(int maxLen)
        {
            StringBuilder sb = new StringBuilder(256);
            sb.Append("Command=").Append(SqlCommandStr).Append(", ");
            // byte[] values are formatted by Util.BytesToLogString using maxLen. No other value is
            // truncated, and a null value is logged as "null".
            foreach (string fieldName in Values.Keys)
            {
                sb.Append(fieldName).Append('=');
                object val = Values[fieldName];
                string valStr;
                if (val is byte[])
                {
                    valStr = Util.BytesToLogString((byte[])val, maxLen);
                }
                else
                {
                    valStr = val == null ? "null" : val.ToString();
                }
                sb.Append(valStr).Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compares Values only; SqlCommandStr is ignored. Byte arrays compare by reference, so
        /// equal content in separate arrays counts as different. Null values equal only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            DBData o = obj as DBData;
            if (o == null)
            {
                return false;
            }
            if (Values.Count != o.Values.Count)
            {
                return false;
            }
            foreach (string curKey in Values.Keys)
            {
                object myVal = Values[curKey];
                object otherVal;
                if (!o.Values.TryGetValue(curKey, out otherVal))
                {
                    return false;
                }
                if (!object.Equals(myVal, otherVal))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hash code is computed from Values only, so equal instances get equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (KeyValuePair<string, object> kv in Values)
            {
                int valHash = kv.Value == null ? 0 : kv.Value.GetHashCode();
                hash = unchecked(hash + (kv.Key.GetHashCode() * 31 + valHash));
            }
            return hash;
        }
    }
}
