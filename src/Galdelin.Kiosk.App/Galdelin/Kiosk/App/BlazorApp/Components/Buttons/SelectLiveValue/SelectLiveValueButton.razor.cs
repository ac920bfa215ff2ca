/*
 * Shows the currently selected value on a truncated MainButton, with an icon class taken from the
 * value's InputIcon. SelectValueData pairs that icon with the SelectValue whose Value text becomes
 * the caption.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons.SelectLiveValue
{
    public class SelectLiveValueButton : BaseButton
    {
        [Parameter]
        public SelectValueData Data { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(0);
            __builder.AddComponentParameter(1, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            // GetIconClass receives "number-inp" together with the icon. When Data is null, the
            // null-conditional skips the call and null is passed to Combine in that position.
            __builder.AddComponentParameter(2, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base truncate btn-select-value",Data?.InputIcon.GetIconClass("number-inp"), CssClass)));
            __builder.AddComponentParameter(3, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddComponentParameter(4, "Command", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Galdelin.Kiosk.Controls.Commands.IButtonCommand>(Command));
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // A null Data or a null Value gives null content here, so the button has no
                // caption text.
                __builder2.AddContent(6,Data?.Value?.Value);
            }
            ));
            __builder.CloseComponent();
        }
    }


    /// <summary>
    /// Input holder for the button: InputIcon chooses the icon class and Value supplies the
    /// displayed text.
    /// </summary>
    public class SelectValueData
    {
        public InputIcon InputIcon { get; set; }
        public SelectValue Value { get; set; }
    }
}
