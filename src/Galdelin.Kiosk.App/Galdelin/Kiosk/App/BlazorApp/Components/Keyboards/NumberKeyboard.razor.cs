/*
 * Copies the input mediator's dot-or-clear-all setting at startup and rerenders whenever the
 * mediator reports a new one.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;

public partial class NumberKeyboard : BaseKeyboard
{
    [Parameter]
    public bool UseDot { get; set; }

    protected override Task OnInitializedAsync()
    {
        if (InputMediator != null)
        {
            UseDot = InputMediator.UseDot ?? false;
            // Plain assignment replaces any earlier handler, so only the latest initialized
            // keyboard follows changes.
            InputMediator.UseDotChanged = async (value) =>
            {
                // A null update keeps the current key.
                if (value.HasValue)
                {
                    UseDot = value.Value;
                    StateHasChanged();
                }
            };
        }

        return base.OnInitializedAsync();
    }
}
