/*
 * Shows up to five key and value pairs under a translated header, with a separator between rows,
 * and renders nothing when Details has no items. HeaderUid lets a parent pick another translation
 * id for the header. The rows come from DetailsList, a copy of the first five entries in the
 * dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.DetailsInfo;

public class DetailsInfoDisplayer : BaseComponent
{
    [Parameter]
    public IDictionary<string, string> Details { get; set; }

    [Parameter]
    public int? HeaderUid { get; set; }

    protected bool UseMoreDetailsBtn { get; set; }

    /// <summary>
    /// Each read builds a new list. The render loop reads Count and the indexer on every pass, so
    /// it rebuilds the list each time; the contents stay the same while Details is unchanged.
    /// </summary>
    protected IList<KeyValuePair<string, string>> DetailsList
    {
        get
        {
            var list = new List<KeyValuePair<string, string>>();

            // Take stops at five. For example, eight entries show the first five, and two entries
            // show both.
            list.AddRange(Details.Take(5));

            return list;
        }
    }

    private async Task OnMoreDetailsClick()
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // HasItems decides whether the whole block, header included, is drawn at all.
        if (!Details.HasItems())
            return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", CssHelper.Combine("detail-container", CssClass));
        __builder.AddAttribute(2, "b-wmldaij0j6");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "header-row");
        __builder.AddAttribute(5, "b-wmldaij0j6");
        __builder.OpenComponent<Translate>(6);
        // GetValueOrDefault(2663) keeps that id when the parent passes no HeaderUid.
        __builder.AddComponentParameter(7, "Uid", HeaderUid.GetValueOrDefault(2663));
        __builder.AddComponentParameter(8, "DefaultValue", "Інформація про платника:");
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.AddMarkupContent(9, "\n        <div class=\"separator-line-secondary-3\" b-wmldaij0j6></div>\n\n        ");

        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "detail-row-container");
        __builder.AddAttribute(12, "b-wmldaij0j6");

        for (var index = 0; index < DetailsList.Count; index++)
        {
            var item = DetailsList[index];

            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "detail-row");
            __builder.AddAttribute(15, "b-wmldaij0j6");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "key-column truncate-2-lines");
            __builder.AddAttribute(18, "b-wmldaij0j6");
            __builder.AddContent(19, item.Key);
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\n                    ");
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "value-column truncate-2-lines");
            __builder.AddAttribute(23, "b-wmldaij0j6");
            __builder.AddContent(24, item.Value);
            __builder.CloseElement();
            __builder.CloseElement();

            // Separators go only between rows. For example, five rows give four separators and a
            // single row gives none.
            if (index < DetailsList.Count - 1)
                __builder.AddMarkupContent(25, "<div class=\"detail-row-separator\" b-wmldaij0j6></div>");
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }
}
