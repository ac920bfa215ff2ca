/*
 * Builds a parent-child tree from a flat list lazily: each pass yields the items whose ParentId
 * matches the requested root and gives each one a deferred sequence of its own children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.Common
{
    public static class TreeItemHelper
    {
        public static IEnumerable<ITreeItem<TId>> GenerateTree<TId>(
            this IEnumerable<ITreeItem<TId>> collection,
            TId? rootId = default(TId?))
            where TId: struct, IEquatable<TId>
        {
            // The default rootId is null, so the top level is the items with no parent; for items
            // {1,null}, {2,1}, {3,1} it yields 1, whose ChildItems then yield 2 and 3. Parent
            // links must not form a cycle, or enumerating descendants recurses without end.
            foreach (var c in collection.Where(c => EqualityComparer<TId?>.Default.Equals(c.ParentId, rootId)))
            {
                // ChildItems receives an unevaluated query, so the whole collection is scanned
                // again each time any level is enumerated.
                c.ChildItems = collection.GenerateTree<TId>(c.Id);
                yield return c;
            }
        }
    }
}
