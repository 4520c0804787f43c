/*
 * Returns true only for a sequence that is not null and holds at least one element.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Extensions
{
    public static class Extensions
    {
        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}
