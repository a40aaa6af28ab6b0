/*
 * Copies every relation of the set into an array at the given index by first turning the set's
 * enumeration into a list, so List.CopyTo does the bounds and space checks and throws if the array
 * is too short.
 */
using System;
using System.Linq;

namespace SELLELIN.Tools
{
    public partial class RelationSet<Key1, Key2>
    {
        public void CopyTo(Tuple<Key1, Key2>[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }
    }

    public partial class RelationSet<Key1, Key2, Item>
    {
        public void CopyTo(Tuple<Key1, Key2, Item>[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }
    }
}
