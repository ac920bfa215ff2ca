/*
 * Extension methods that turn a sequence into SelectItem lists for a drop-down. The value is
 * either projected by a selector, the element itself, or, for strings, the same string used as
 * both text and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select
{
    public static class SelecctedItemHelper
    {
        public static List<SelectItem<TValue>> ToSelectItems<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, string> textSelector, Func<TSource, TValue> valueSelector)
        {
            // A null source gives an empty list rather than null. ToList runs both selectors once
            // per element right away.
            return source?.Select(x => new SelectItem<TValue>
            {
                Text = textSelector.Invoke(x),
                Value = valueSelector.Invoke(x)
            })
             .ToList() ?? new List<SelectItem<TValue>>();
        }

        /// <summary>
        /// The element itself becomes the Value, so selection equality later relies on TSource's
        /// default equality.
        /// </summary>
        public static List<SelectItem<TSource>> ToSelectItems<TSource>(this IEnumerable<TSource> source, Func<TSource, string> textSelector)
        {
            return source?.Select(x => new SelectItem<TSource>
            {
                Text = textSelector.Invoke(x),
                Value = x
            })
            .ToList() ?? new List<SelectItem<TSource>>();
        }

        public static List<SelectItem<string>> ToSelectItems(this IEnumerable<string> source)
        {
            // Each string serves as both its display text and its value.
            return source?.Select(x => new SelectItem<string>
            {
                Text = x,
                Value = x
            })
            .ToList() ?? new List<SelectItem<string>>();
        }
    }
}
