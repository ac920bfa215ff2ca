/*
 * Renders the offer button as a MainButton with accent-border styling and a translated caption. It
 * overrides DefaultCommand with a command built by WindowCommands.OfferCommandCreate for this
 * component. Click action, Disabled and Command pass through to MainButton unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class OfferButton : BaseButton
{
    protected override IButtonCommand DefaultCommand => WindowCommands.OfferCommandCreate(this);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        // The caller's CssClass is joined after a space; a null value yields a trailing space, not
        // the text null.
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-accent-border " + CssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(6);
            content.AddComponentParameter(7, "Uid", 2567);
            content.AddComponentParameter(8, "DefaultValue", "ОФЕРТА");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
