/*
 * Shows a supplier message under a header row that holds an info icon and a translated caption,
 * with the message span styled by the truncate-2-lines class. A null, empty or whitespace-only
 * Message renders nothing at all. The scoped style attribute is added to every element and also
 * written literally inside the raw icon markup.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.ProviderMessage;

public class ProviderMessageHeaderDispalyer
    : BaseComponent
{
    private const string CssScope = "b-zmwnohcco6";

    [Parameter] public string Message { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (string.IsNullOrWhiteSpace(Message))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "base-logo-image testimonial-communal-counter-left-image");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "stack-panel-horizontal msg-header-container");
        builder.AddAttribute(5, CssScope);
        // The scope attribute here is literal text in the markup and must match CssScope.
        builder.AddMarkupContent(6, "<div class=\"base-logo-image info-round-secondary-4-img\" b-zmwnohcco6></div>\n            ");
        builder.OpenComponent<Translate>(7);
        builder.AddComponentParameter(8, "CssClass", "msg-header truncate");
        builder.AddComponentParameter(9, "Uid", 2704);
        builder.AddComponentParameter(10, "DefaultValue", "Інфо від постачальника:");
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\n        ");

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "msg truncate-2-lines");
        builder.AddAttribute(14, CssScope);
        // AddContent inserts Message as text, so any markup it contains is displayed rather than
        // parsed.
        builder.AddContent(15, Message);
        builder.CloseElement();

        builder.CloseElement();
    }
}
