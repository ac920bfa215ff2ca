/*
 * Icon-only variant of HomeButton. It keeps the inherited home default command but renders a
 * MainButton with the extra home-icon-btn class and no child content, so no caption is shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class HomeIconButton : HomeButton
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-secondary-2-border home-icon-btn " + CssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.CloseComponent();
    }
}
