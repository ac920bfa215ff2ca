/*
 * Holds the state shared by the checkbox components: the checked and disabled flags, each with a
 * change callback for two-way binding, plus an extra class for an inner element.
 */
using Microsoft.AspNetCore.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Checkbox
{
    public class CheckBoxBase : BaseComponent
    {
        [Parameter]
        public bool IsChecked { get; set; } = false;
        [Parameter]
        public EventCallback<bool> IsCheckedChanged { get; set; }
        [Parameter]
        public bool Disabled { get; set; } = false;
        [Parameter]
        public EventCallback<bool> DisabledChanged { get; set; }
        [Parameter]
        public string InnerCssClass { get; set; }
    }
}
