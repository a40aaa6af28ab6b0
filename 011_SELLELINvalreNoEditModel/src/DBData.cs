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
            // truncated, and a null value throws.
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
                    valStr = val.ToString();
                }
                sb.Append(valStr).Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compares Values only; SqlCommandStr is ignored. Byte arrays compare by reference, so
        /// equal content in separate arrays counts as different. A null value of its own throws.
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
                if (!myVal.Equals(otherVal))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Equal instances can still get different hash codes, so hash-based collections will not
        /// treat them as the same key.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
