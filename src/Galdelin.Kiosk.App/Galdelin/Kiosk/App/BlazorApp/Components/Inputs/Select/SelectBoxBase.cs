/*
 * Holds the state of a generic drop-down and maps between a TValue and the index of its item.
 * Options carry their list index as value. OnChange parses the chosen index back, stores the
 * matching item's Value and raises ValueChanged, then SelectedChanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.Extensions;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Select
{
    public class SelectBoxBase<TValue> : BaseComponent
    {
        [Parameter]
        public TValue Value { get; set; }

        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<TValue> SelectedChanged { get; set; }

        [Parameter]
        public List<SelectItem<TValue>> Items { get; set; } = new List<SelectItem<TValue>>();

        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Matches with the default equality comparer and returns the first match. It returns -1
        /// when no item's Value equals Value, so no option is marked selected.
        /// </summary>
        protected int SelectedIndex => Items.FindIndex(x => EqualityComparer<TValue>.Default.Equals(x.Value, Value));

        protected async Task OnChange(ChangeEventArgs e)
        {
            // A non-numeric or out-of-range option value is ignored. For example, "5" with three
            // items changes nothing and raises no callbacks.
            if (int.TryParse(e.Value?.ToString(), out var idx) && idx >= 0 && idx < Items.Count)
            {
                // The local Value is set before ValueChanged is raised, so the component shows the
                // new choice even if the parent does not bind it back.
                Value = Items[idx].Value;
                await ValueChanged.InvokeAsync(Value);
                await SelectedChanged.SafeInvokeAsync(Value);
            }
        }
    }
}
