/*
 * Null-safe emptiness checks for collections and sequences.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Determines whether the collection contains any items.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="source">The collection to check.</param>
        /// <returns><see langword="true"/> if the collection is not null and has at least one item; otherwise, <see langword="false"/>.</returns>
        public static bool HasItems<T>(this ICollection<T> source)
        {
            // Count is read directly, so nothing is enumerated; for a List or an array the
            // compiler picks this overload over the IEnumerable one because ICollection<T> is more
            // specific.
            return source != null && source.Count > 0;
        }
       
        /// <summary>
        /// Determines whether the collection contains any items.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection.</typeparam>
        /// <param name="source">The collection to check.</param>
        /// <returns><see langword="true"/> if the collection is not null and has at least one item; otherwise, <see langword="false"/>.</returns>
        public static bool HasItems<T>(this IEnumerable<T> source)
        {
            // Any pulls at most one element, which on a lazy sequence runs its code up to the
            // first item and, for a one-shot source, consumes that item.
            return source != null && source.Any();
        }
    }
}
