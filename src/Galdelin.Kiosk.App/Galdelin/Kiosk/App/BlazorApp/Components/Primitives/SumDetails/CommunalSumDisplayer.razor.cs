/*
 * Shows three stacked lines, each a translated label, an amount and a translated currency unit,
 * split by separator lines. The markup matches that of SumDetailsDisplayer, which it derives from.
 * The only difference is its own scope attribute, so a separate stylesheet can style it. It
 * declares the same parameters again under the same names. Each label uid and default text falls
 * back to a fixed value when the parent leaves it null.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails {
    public class CommunalSumDisplayer : SumDetailsDisplayer {

        /// <summary>
        /// Differs from the base class's value, so each class's scoped styles apply only to its own
        /// markup.
        /// </summary>
        private const string Scope = "b-w1hi988bie";

        /// <summary>
        /// Each line takes three parameters: an optional label uid, an optional fallback text and
        /// the amount. A null uid or text is replaced at render time, not here.
        /// </summary>
        [Parameter] public int? TotalSumUid { get; set; }
        [Parameter] public string TotalSumUidDefault { get; set; }
        [Parameter] public decimal TotalSum { get; set; }
        [Parameter] public int? SumUid { get; set; }
        [Parameter] public string SumUidDefault { get; set; }
        [Parameter] public decimal Sum { get; set; }
        [Parameter] public int? CommissionSumUid { get; set; }
        [Parameter] public string CommissionSumUidDefault { get; set; }
        [Parameter] public decimal CommissionSum { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            // CssHelper.Combine merges the fixed layout class with the inherited CssClass the
            // caller set.
            builder.AddAttribute(1, "class", CssHelper.Combine("container-layout", new[] { CssClass }));
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "line first-line");
            builder.AddAttribute(5, Scope);
            builder.OpenComponent<Translate>(6);
            // GetValueOrDefault and ?? apply the fallbacks independently, so a parent may override
            // only the uid, only the text, or both. For example, TotalSumUid null with
            // TotalSumUidDefault set uses uid 2353 with the caller's text.
            builder.AddComponentParameter(7, "Uid", TotalSumUid.GetValueOrDefault(2353));
            builder.AddComponentParameter(8, "DefaultValue", TotalSumUidDefault ?? "ВНЕСЕНО:");
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "sum");
            builder.AddAttribute(12, Scope);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, Scope);
            // The amount is formatted by ToStringHelper.ToMoneyString with the two-decimal
            // currency pattern; the unit follows as a separate translated element.
            builder.AddContent(15, ToStringHelper.ToMoneyString(TotalSum, "C2"));
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n            ");
            builder.OpenComponent<Translate>(17);
            // The unit uid is fixed rather than a parameter, so all three lines always show the
            // same unit label.
            builder.AddComponentParameter(18, "Uid", 2354);
            builder.AddComponentParameter(19, "DefaultValue", "грн");
            builder.AddComponentParameter(20, "CssClass", "units");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            // The separator is raw markup, so the scope attribute is written into the string by
            // hand. Without it the scoped separator styles would not match this div.
            builder.AddMarkupContent(21, $"\n    <div class=\"separator-line\" {Scope}></div>\n    ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "line second-line");
            builder.AddAttribute(24, Scope);
            builder.OpenComponent<Translate>(25);
            builder.AddComponentParameter(26, "Uid", SumUid.GetValueOrDefault(2355));
            builder.AddComponentParameter(27, "DefaultValue", SumUidDefault ?? "ЗАРАХОВАНО:");
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\n        ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "sum");
            builder.AddAttribute(31, Scope);
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, Scope);
            builder.AddContent(34, ToStringHelper.ToMoneyString(Sum, "C2"));
            builder.CloseElement();
            builder.AddMarkupContent(35, "\n            ");
            builder.OpenComponent<Translate>(36);
            builder.AddComponentParameter(37, "Uid", 2354);
            builder.AddComponentParameter(38, "DefaultValue", "грн");
            builder.AddComponentParameter(39, "CssClass", "units");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, $"\n    <div class=\"separator-line\" {Scope}></div>\n    ");

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "line third-line");
            builder.AddAttribute(43, Scope);
            builder.OpenComponent<Translate>(44);
            builder.AddComponentParameter(45, "Uid", CommissionSumUid.GetValueOrDefault(2356));
            builder.AddComponentParameter(46, "DefaultValue", CommissionSumUidDefault ?? "КОМІСІЯ:");
            builder.CloseComponent();
            builder.AddMarkupContent(47, "\n        ");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "sum");
            builder.AddAttribute(50, Scope);
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, Scope);
            builder.AddContent(53, ToStringHelper.ToMoneyString(CommissionSum, "C2"));
            builder.CloseElement();
            builder.AddMarkupContent(54, "\n            ");
            builder.OpenComponent<Translate>(55);
            builder.AddComponentParameter(56, "Uid", 2354);
            builder.AddComponentParameter(57, "DefaultValue", "грн");
            builder.AddComponentParameter(58, "CssClass", "units");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
