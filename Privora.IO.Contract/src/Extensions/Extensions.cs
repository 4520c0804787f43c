/*
 * Null-tolerant helpers for sequences and lists. IsNullOrEmpty is the negation of
 * IsNotNullOrEmpty, so both treat null and empty the same way. OrEmptyIfNull and OrNullIfEmpty
 * convert between a null list and an empty one in opposite directions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract.Extensions
{
    public static class Extensions
    {
        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null) return false;
            // Any() reads at most one element, so a lazy sequence is only partly run. A sequence
            // that can be read only once loses that element.
            return source.Any();
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return !source.IsNotNullOrEmpty();
        }

        public static IEnumerable<T> OrEmptyIfNull<T>(this IEnumerable<T> list)
        {
            return list ?? Enumerable.Empty<T>();
        }

        public static List<T> OrNullIfEmpty<T>(this List<T> list)
        {
            // An empty list becomes null. A null list and a non-empty list are returned unchanged.
            if (list != null && !list.Any()) return null;
            return list;
        }
    }
}
