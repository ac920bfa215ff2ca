/*
 * Renders the next button as a MainButton with green next styling. Besides click action, Disabled
 * and Command, it also forwards a DisabledChanged callback, which the home and offer buttons do
 * not. The inner fragment shows the default translated caption only when no ChildContent is
 * supplied.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class NextButton : BaseButton
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        builder.AddComponentParameter(2, "CssClass", "btn-base btn-page-size btn-green-next-border btn-next " + CssClass);
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "DisabledChanged", EventCallback.Factory.Create<bool>(this, DisabledChanged));
        builder.AddComponentParameter(5, "Command", Command);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            // This check runs inside the fragment, so it reads ChildContent when the fragment
            // renders. Any supplied content replaces the default caption completely rather than
            // being added to it.
            if (ChildContent == null)
            {
                content.OpenComponent<Translate>(7);
                content.AddComponentParameter(8, "Uid", 105);
                content.AddComponentParameter(9, "DefaultValue", "ДАЛІ");
                content.CloseComponent();
            }
            else
            {
                content.AddContent(10, ChildContent);
            }
        }));
        builder.CloseComponent();
    }
}
