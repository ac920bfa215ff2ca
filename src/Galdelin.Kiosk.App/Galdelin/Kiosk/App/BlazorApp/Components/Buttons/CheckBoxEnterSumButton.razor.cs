/*
 * Renders the enter-amount button by wrapping MainButton and forwarding the click action, the
 * disabled state, its change callback and the command. It shows a translated default label when no
 * child content is supplied.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class CheckBoxEnterSumButton : BaseButton
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MainButton>(0);
            builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
            builder.AddComponentParameter(2, "CssClass", "btn-base btn-check-box-enter-sum  " + CssClass);
            builder.AddComponentParameter(3, "Disabled", Disabled);
            // Forwards MainButton's disabled-state changes to this button's DisabledChanged
            // handler.
            builder.AddComponentParameter(4, "DisabledChanged", EventCallback.Factory.Create<bool>(this, DisabledChanged));
            builder.AddComponentParameter(5, "Command", Command);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                if (ChildContent == null)
                {
                    content.OpenComponent<Translate>(7);
                    content.AddComponentParameter(8, "Uid", 2918);
                    // Here \n is a real newline, which splits the default label across two lines.
                    content.AddComponentParameter(9, "DefaultValue", "ВВЕДІТЬ\nСУМУ");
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
}
