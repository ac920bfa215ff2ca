/*
 * Renders the header personal-area button as a MainButton with the personal-area classes and a
 * translated caption. It forwards this button's click action and command to MainButton.
 * DisablePersonalArea always returns true, so MainButton always receives Disabled as true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class HeaderPersonalAreaButton : BaseButton
{
    public bool DisablePersonalArea
    {
        get
        {
            return true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-right-image btn-primary-5-solid btn-personal-area " + CssClass);
        // Because DisablePersonalArea is always true, the result of this OR never depends on the
        // component's own Disabled parameter.
        builder.AddComponentParameter(3, "Disabled", DisablePersonalArea || Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Translate>(6);
            content.AddComponentParameter(7, "Uid", 2269);
            content.AddComponentParameter(8, "DefaultValue", "КАБІНЕТ");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
