using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Walks up trees given by a parent function.
    /// </summary>
    public static class TreeUtility
    {
        /// <summary>
        /// The nodes from node up to parent, both included; with a null parent (or one that is not
        /// above node) up to the root. Empty for a null node.
        /// </summary>
        public static IEnumerable<T> PathToParent<T>(T node, T parent, Func<T, T> getParent) where T : class
        {
            var path = new List<T>();
            for (T cur = node; cur != null; cur = getParent(cur))
            {
                path.Add(cur);
                if (parent != null && ReferenceEquals(cur, parent))
                    break;
            }
            return path;
        }

        /// <summary>
        /// The nearest node that is an ancestor of (or equal to) both a and b; null if they share
        /// none or either is null.
        /// </summary>
        public static T FindCommonAncestor<T>(T a, T b, Func<T, T> getParent) where T : class
        {
            if (a == null || b == null)
                return null;
            var ancestorsOfA = new HashSet<T>(PathToParent(a, null, getParent));
            return PathToParent(b, null, getParent).FirstOrDefault(node => ancestorsOfA.Contains(node));
        }
    }
}
