/*
 * Renders payer details as a vertical card with one horizontal row per PayerInfo, in collection
 * order, and a separator line between rows. Each row shows a label and a truncated value. The
 * label is translated text when the item has a Uid, and an icon class otherwise. Nothing renders
 * when the collection has no items.
 */
using System.Linq;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Primitives.CommunalHeaderAccountInfo;

public class CommunalHeaderAccountInfoDisplayer
    : BaseComponent
{
    /// <summary>
    /// Used as a valueless attribute for scoped styles and repeated literally in the separator
    /// markup, so both copies must match.
    /// </summary>
    private const string CssScope = "b-arn1vvt0s9";

    [Parameter] public ICollection<PayerInfo> PayerInfos { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!PayerInfos.HasItems())
        {
            return;
        }

        builder.OpenElement(0, "div");
        // CssClass from the base component is appended so a parent can add its own classes to the
        // card.
        builder.AddAttribute(1, "class", CssHelper.Combine("stack-panel-vertical payer-info-card", CssClass));
        builder.AddAttribute(2, CssScope);

        foreach (var info in PayerInfos)
        {
            // The same sequence numbers repeat on each loop pass, which Blazor allows; with no key
            // set, rows are matched by position across renders.
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "stack-panel-horizontal info-row");
            builder.AddAttribute(5, CssScope);

            if (info.HasUid)
            {
                builder.OpenComponent<Translate>(6);
                builder.AddComponentParameter(7, "CssClass", "text-name truncate");
                builder.AddComponentParameter(8, "Message", info.Uid);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(9, "div");
                // The icon element only carries a class and has no content.
                builder.AddAttribute(10, "class", ConverterHelpers.GetIconClass(info.Icon, null));
                builder.AddAttribute(11, CssScope);
                builder.CloseElement();
            }

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "info-value truncate");
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, info.Value);
            builder.CloseElement();

            builder.CloseElement();

            // The separator is skipped only for the item that is the same instance as Last(), so
            // no line follows the final row; if that instance also appears earlier, those rows
            // lose their separator too, and Last() is evaluated on every pass.
            if (!ReferenceEquals(info, PayerInfos.Last()))
            {
                builder.AddMarkupContent(16, "<div class=\"separator-line\" b-arn1vvt0s9></div>");
            }
        }

        builder.CloseElement();
    }
}
