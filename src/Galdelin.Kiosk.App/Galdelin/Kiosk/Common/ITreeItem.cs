/*
 * Tree node contract: an Id, a ParentId that is null for roots, and a write-only ChildItems that
 * GenerateTree assigns.
 */
using System;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Common
{
    public interface ITreeItem<TId>
        where TId : struct, IEquatable<TId>
    {
        TId Id { get; }
        TId? ParentId { get; }
        IEnumerable<ITreeItem<TId>> ChildItems { set; }
    }
}
