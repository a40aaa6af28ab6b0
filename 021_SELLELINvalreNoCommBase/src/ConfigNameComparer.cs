/*
 * Orders ConfigObjects by their Name, passing both names to a NumericStringComparer held by the
 * comparer.
 */
using System.Collections.Generic;

using static SELLELIN.Tools.StringUtility;

namespace SELLELIN.valreNo.CommBase
{
    public class ConfigNameComparer : IComparer<ConfigObject>
    {
        public int Compare(ConfigObject x, ConfigObject y)
        {
            return m_compareNames.Compare(x.Name, y.Name);
        }

        IComparer<string> m_compareNames = new NumericStringComparer();
    }
}
