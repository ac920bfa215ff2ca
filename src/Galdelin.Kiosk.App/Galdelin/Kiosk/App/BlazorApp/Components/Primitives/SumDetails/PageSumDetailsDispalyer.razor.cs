/*
 * Shows a two-row, three-column table, with labels in the first row and amounts in the second,
 * plus an optional alert line below it. It derives from SumDetailsDisplayer and reads the
 * inherited uid and amount parameters instead of declaring its own; only AmountAlert is new. The
 * third column's amount is not formatted here but handed to the Translate component as a format
 * argument.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails {
    public class PageSumDetailsDispalyer : SumDetailsDisplayer {
        private const string Scope = "b-aist16ytdw";

        /// <summary>
        /// Any non-empty text adds an alert row; null or empty text leaves the row out entirely.
        /// </summary>
        [Parameter] public string AmountAlert { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            // CssHelper.Combine merges the fixed width class with the inherited CssClass the
            // caller set.
            builder.AddAttribute(1, "class", CssHelper.Combine("sum-details-displayer width-660", new[] { CssClass }));
            builder.AddAttribute(2, Scope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, Scope);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "data-row data-row-1");
            builder.AddAttribute(7, Scope);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "column-1");
            builder.AddAttribute(10, Scope);
            // Column labels come from TotalSumUid, CommissionSumUid and SumUid in that order. Each
            // has a fixed fallback uid and a constant fallback text.
            builder.OpenComponent<Translate>(11);
            builder.AddComponentParameter(12, "Uid", TotalSumUid.GetValueOrDefault(2344));
            builder.AddComponentParameter(13, "DefaultValue", "Введено:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n            ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "column-2");
            builder.AddAttribute(17, Scope);
            builder.OpenComponent<Translate>(18);
            builder.AddComponentParameter(19, "Uid", CommissionSumUid.GetValueOrDefault(2345));
            builder.AddComponentParameter(20, "DefaultValue", "Комісія:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n            ");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "column-3");
            builder.AddAttribute(24, Scope);
            builder.OpenComponent<Translate>(25);
            builder.AddComponentParameter(26, "Uid", SumUid.GetValueOrDefault(2346));
            builder.AddComponentParameter(27, "DefaultValue", "Всього:");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            // Written as raw markup, so the scope attribute is interpolated by hand to let scoped
            // styles reach the separator.
            builder.AddMarkupContent(28, $"\n        <div class=\"separator-line-secondary-3\" {Scope}></div>\n        ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "data-row data-row-2");
            builder.AddAttribute(31, Scope);
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "column-1 bold");
            builder.AddAttribute(34, Scope);
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, Scope);
            // The values follow this column order: Sum in the first column, CommissionSum in the
            // second and TotalSum in the third.
            builder.AddContent(37, ToStringHelper.ToMoneyString(Sum, "C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n            ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "column-2 bold");
            builder.AddAttribute(41, Scope);
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, Scope);
            builder.AddContent(44, ToStringHelper.ToMoneyString(CommissionSum, "C2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n            ");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "column-3 bold");
            builder.AddAttribute(48, Scope);
            builder.OpenComponent<Translate>(49);
            builder.AddComponentParameter(50, "Uid", 2351);
            builder.AddComponentParameter(51, "DefaultValue", "{0:C} грн");
            // The boxed TotalSum goes in as FormatParam, which the {0:C} placeholder of the
            // fallback pattern refers to. Amount and unit therefore form one translated string
            // here, unlike the first two columns.
            builder.AddComponentParameter(52, "FormatParam", TotalSum);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // The alert row is built inside the outer div but after the table div closed above.
            // Its sequence numbers 53 to 58 are fixed constants, so Blazor's diff can match the
            // row as it appears and disappears between renders.
            if (!string.IsNullOrEmpty(AmountAlert)) {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "amount-alert-row");
                builder.AddAttribute(55, Scope);
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, Scope);
                builder.AddContent(58, AmountAlert);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
