/*
 * Renders the header payment-search button as a MainButton with fixed search-payment classes and a
 * translated caption. It hands this button's click action, Disabled flag and command straight to
 * MainButton.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class HeaderSearchPaymentButton : BaseButton
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        // The caller's CssClass is appended after a space. When it is null, string concatenation
        // adds nothing, leaving a trailing space rather than the word null.
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-right-image btn-primary-5-solid btn-search-payment " + CssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(6);
            content.AddComponentParameter(7, "Uid", 2270);
            content.AddComponentParameter(8, "DefaultValue", "ПОШУК ПЛАТЕЖУ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
