/*
 * Asynchronous Any: awaits the predicate for one item at a time, in order, and stops at the first
 * true, so later items are never evaluated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Utilities.ExtensionHelpers
{
    public static class IEnumerableExtentions
    {
        public static async Task<bool> AnyAsync<T>(this IEnumerable<T> source,
            Func<T, Task<bool>> predicate)
        {
            foreach (var item in source)
            {
                if (await predicate(item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
