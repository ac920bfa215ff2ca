/*
 * Base panel for the amount displays: three lines, each a translated label, a formatted amount and
 * a translated currency unit, separated by thin divider divs. The parent sets three amounts and,
 * for each, an optional label uid and fallback text. Nulls are replaced by fixed uids and texts
 * during rendering, so the panel always has labels. Derived displayers either reuse or redeclare
 * these parameters and supply their own markup and scope attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.CommonExtentions.Format;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.SumDetails
{
  public class SumDetailsDisplayer : BaseComponent
  {
    /// <summary>
    /// A valueless attribute stamped on every element this class renders, so its scoped stylesheet
    /// matches only this markup.
    /// </summary>
    private const string Scope = "b-oe46zcxw8t";

    /// <summary>
    /// Nullable so that null means the fixed uid is used. A value of 0 is a real value and passes
    /// through GetValueOrDefault unchanged.
    /// </summary>
    [Parameter] public int? TotalSumUid { get; set; } 
    [Parameter] public string TotalSumUidDefault { get; set; }
    /// <summary>
    /// Amounts are decimal and have no fallback: an unset amount is 0 and is formatted like any
    /// other value.
    /// </summary>
    [Parameter] public decimal TotalSum { get; set; } 
    [Parameter] public int? SumUid { get; set; } 
    [Parameter] public string SumUidDefault { get; set; }
    [Parameter] public decimal Sum { get; set; } 
    [Parameter] public int? CommissionSumUid { get; set; } 
    [Parameter] public string CommissionSumUidDefault { get; set; }
    [Parameter] public decimal CommissionSum { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // Sequence numbers run from 0 to 58 in source order and never depend on data, which Blazor's
      // diffing relies on to match frames between renders.
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", CssHelper.Combine("container-layout", new[] { CssClass }));
      builder.AddAttribute(2, Scope);

      builder.OpenElement(3, "div");
      builder.AddAttribute(4, "class", "line first-line");
      builder.AddAttribute(5, Scope);
      builder.OpenComponent<Translate>(6);
      builder.AddComponentParameter(7, "Uid", TotalSumUid.GetValueOrDefault(2353));
      // The fallbacks are separate. For example, a parent setting only TotalSumUid to 500 gets uid
      // 500 with the fixed fallback text.
      builder.AddComponentParameter(8, "DefaultValue", TotalSumUidDefault ?? "ВНЕСЕНО:");
      builder.CloseComponent();
      builder.AddMarkupContent(9, "\n        ");
      builder.OpenElement(10, "div");
      builder.AddAttribute(11, "class", "sum");
      builder.AddAttribute(12, Scope);
      builder.OpenElement(13, "span");
      builder.AddAttribute(14, Scope);
      // ToStringHelper.ToMoneyString receives the two-decimal currency pattern; the unit is
      // rendered separately after the span.
      builder.AddContent(15, ToStringHelper.ToMoneyString(TotalSum, "C2"));
      builder.CloseElement();
      builder.AddMarkupContent(16, "\n            ");
      builder.OpenComponent<Translate>(17);
      builder.AddComponentParameter(18, "Uid", 2354);
      builder.AddComponentParameter(19, "DefaultValue", "грн");
      builder.AddComponentParameter(20, "CssClass", "units");
      builder.CloseComponent();
      builder.CloseElement();
      builder.CloseElement();
      // Because this separator is raw markup rather than builder calls, Scope is interpolated into
      // the string so the scoped styles reach it.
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
      // The unit label uses the same fixed uid on all three lines, and no parameter can change it.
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
