/*
 * Renders a wait heading with a progress bar below it, letting the caller choose the heading's
 * translation Uid.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Validation;

public class WaitScreen : ComponentBase
{
    private const string CssScope = "b-rw5kxmj7g6";

    [Parameter] public int? UidHeader { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h1");
        builder.AddAttribute(1, "class", "validation-heading");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<Translate>(3);
        // With no UidHeader, 352 is used, the same Uid as the validation screen's wait text; the
        // DefaultValue passed stays the same whatever Uid is chosen.
        builder.AddComponentParameter(4, "Uid", UidHeader ?? 352);
        builder.AddComponentParameter(5, "DefaultValue", "Зачекайте, будь ласка...");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");

        builder.OpenComponent<Progress>(7);
        builder.CloseComponent();
    }
}
