/*
 * Renders the header search button as a MainButton whose content is a horizontal container holding
 * a translated caption and a separator div. Uid and UidDefaultValue are parameters with defaults,
 * so one component can show different captions. IsLeft decides which side of the caption the
 * separator sits on, and it also adds an extra class. Click action, Disabled and Command pass
 * through to MainButton unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Controls.Commands;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons;

public class HeaderSearchButton : BaseButton
{
    [Parameter]
    public bool IsLeft { get; set; } = false;

    [Parameter]
    public int Uid { get; set; } = 2272;

    [Parameter]
    public string UidDefaultValue { get; set; } = "ПОШУК ПОСЛУГ";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string separator = "<div class=\"header-search-btn-separator\"></div>";

        builder.OpenComponent<MainButton>(0);
        builder.AddComponentParameter(1, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        // IfTrue yields "right" only when IsLeft is set; otherwise it yields null, which goes to
        // Combine alongside the base classes and the caller's CssClass.
        builder.AddComponentParameter(2, "CssClass", CssHelper.Combine("btn-base btn-page-size btn-secondary-2-border btn-right-image header-search-btn",
            CssHelper.IfTrue(IsLeft, "right", null), CssClass));
        builder.AddComponentParameter(3, "Disabled", Disabled);
        builder.AddComponentParameter(4, "Command", Command);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "stack-panel-horizontal header-search-btn-container");
            // Exactly one of the two branches emits the separator. With IsLeft true it comes
            // before the caption, otherwise after it, and each position has its own sequence
            // number, 8 or 12.
            if (IsLeft)
            {
                content.AddMarkupContent(8, separator);
            }
            content.OpenComponent<Translate>(9);
            content.AddComponentParameter(10, "Uid", Uid);
            content.AddComponentParameter(11, "DefaultValue", UidDefaultValue);
            content.CloseComponent();
            if (!IsLeft)
            {
                content.AddMarkupContent(12, separator);
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
