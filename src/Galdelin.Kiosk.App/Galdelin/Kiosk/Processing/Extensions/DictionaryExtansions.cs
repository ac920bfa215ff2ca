/*
 * Compares two dictionaries by key and sorts their entries into added, changed, unchanged and
 * removed lists, returned as a deconstructable Diff.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.Processing.Extensions;

public static class DictExtensions
{
    /// <summary>
    /// For first {a:1,b:2} and second {b:3,c:4}, this gives Added [(c,4)], Removed [(a,1)], Changed
    /// [(b,3)] and Unchanged empty.
    /// </summary>
    public static Diff<TKey, TValue> GetDiffs<TKey, TValue>(
        this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second,
        Func<TValue, TValue, bool> comparer = null)
    {
        var added = second.Keys.Except(first.Keys).Select(x => (x, second[x])).ToList();
        var removed = first.Keys.Except(second.Keys).Select(x => (x, first[x])).ToList();

        var changed = new List<(TKey, TValue)>();
        var unchanged = new List<(TKey, TValue)>();
        // Only keys present in both dictionaries are compared, and the value kept is the one from
        // second.
        foreach (var (key, val) in second)
        {
            if (!first.TryGetValue(key, out var first_val))
            {
                continue;
            }

            // With no comparer, the ?. gives null and EqualityComparer default equality decides; a
            // supplied comparer gets the old value first and the new value second.
            var eq = comparer?.Invoke(first_val, val) ??
                     EqualityComparer<TValue>.Default.Equals(first_val, val);
            if (eq)
            {
                unchanged.Add((key, val));
            }
            else
            {
                changed.Add((key, val));
            }
        }

        return new Diff<TKey, TValue>(added, changed, unchanged, removed);
    }
}

/// <summary>
/// The four lists are stored as passed in, so the caller who built them still shares them.
/// </summary>
public readonly struct Diff<TKey, TValue>
{
    public readonly IList<(TKey, TValue)> Added;
    public readonly IList<(TKey, TValue)> Changed;
    public readonly IList<(TKey, TValue)> Unchanged;
    public readonly IList<(TKey, TValue)> Removed;

    public Diff(IList<(TKey, TValue)> added,
        IList<(TKey, TValue)> changed,
        IList<(TKey, TValue)> unchanged,
        IList<(TKey, TValue)> removed)
    {
        Added = added;
        Changed = changed;
        Unchanged = unchanged;
        Removed = removed;
    }

    /// <summary>
    /// Lets callers write var (added, changed, unchanged, removed) = first.GetDiffs(second).
    /// </summary>
    public void Deconstruct(
        out IList<(TKey, TValue)> added,
        out IList<(TKey, TValue)> changed,
        out IList<(TKey, TValue)> unchanged,
        out IList<(TKey, TValue)> removed)
    {
        added = Added;
        changed = Changed;
        unchanged = Unchanged;
        removed = Removed;
    }
}
