/*
 * Offers two comparison helpers: an equality comparer that matches items by a key projected from
 * each, and an ordering of IP addresses by their raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SELLELIN.Tools.Comparers
{
    /// <summary>
    /// Equates items by a key taken from each.
    /// </summary>
    public class ProjectionComparer<TSource, TKey> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TKey> m_projection;

        public ProjectionComparer(Func<TSource, TKey> projection)
        {
            m_projection = projection;
        }

        public bool Equals(TSource x, TSource y)
        {
            // Both items go through the projection, and their keys are compared with TKey's
            // default equality.
            return EqualityComparer<TKey>.Default.Equals(m_projection(x), m_projection(y));
        }

        public int GetHashCode(TSource obj)
        {
            TKey key = m_projection(obj);
            // A null key hashes to 0, in line with Equals, which treats two null keys as equal.
            return key == null ? 0 : key.GetHashCode();
        }
    }

    /// <summary>
    /// Orders IP addresses byte by byte, most significant first.
    /// </summary>
    public static class IPComparer
    {
        public static int CompareAddresses(IPAddress a, IPAddress b)
        {
            byte[] ab = a.GetAddressBytes();
            byte[] bb = b.GetAddressBytes();
            // Byte count decides first, so every IPv4 address (4 bytes) sorts before every IPv6
            // address (16 bytes).
            if (ab.Length != bb.Length)
                return ab.Length.CompareTo(bb.Length);
            for (int i = 0; i < ab.Length; i++)
            {
                // Otherwise the first differing byte decides.
                if (ab[i] != bb[i])
                    return ab[i].CompareTo(bb[i]);
            }
            return 0;
        }
    }
}
