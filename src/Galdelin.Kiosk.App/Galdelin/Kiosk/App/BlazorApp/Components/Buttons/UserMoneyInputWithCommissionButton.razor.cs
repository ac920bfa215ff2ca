/*
 * Extends the amount button to show the entered sum next to the commission, with a divider between
 * them. For a rest payment it shows a single translated text instead. It reuses IsHilighted and
 * IsRest from UserMoneyInputButton and adds PayCommission as the second figure. Unlike the base,
 * it passes Disabled on to MainButton.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class UserMoneyInputWithCommissionButton : UserMoneyInputButton
    {
        [Parameter]
        public decimal? PayCommission { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "b-8guntta8sn");
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(2);
            // The base class's "empty" class is not used here; only "error" and "rest" can be
            // added. IsRest makes IsAmountEntered true, so a rest button never carries the error
            // class: EnterSumRequired true with IsRest true gives IsHilighted false.
            __builder.AddComponentParameter(3, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base btn-page-size btn-user-money-input-with-commission", CssClass, Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.IfTrue(IsHilighted, "error"), Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.IfTrue(IsRest, "rest"))));
            __builder.AddComponentParameter(4, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
            __builder.AddComponentParameter(5, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "sum-container");
                __builder2.AddAttribute(9, "b-8guntta8sn");
                // In rest mode no amounts are rendered at all. The translated text takes the
                // pay-sum class, so it sits in the slot where the amount would otherwise appear.
                if (IsRest)
                {
                    __builder2.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate>(10);
                    __builder2.AddComponentParameter(11, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("pay-sum"));
                    __builder2.AddComponentParameter(12, "Uid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2424));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenElement(13, "span");
                    __builder2.AddAttribute(14, "class", "pay-sum");
                    __builder2.AddAttribute(15, "b-8guntta8sn");
                    __builder2.AddContent(16, Galdelin.Kiosk.CommonExtentions.Format.ToStringHelper.ToMoneyString(UserMoneyInput, "C2"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(17, "\n                    <div class=\"sum-separator\" b-8guntta8sn></div>\n                    ");
                    __builder2.OpenElement(18, "span");
                    __builder2.AddAttribute(19, "class", "commisson-sum");
                    __builder2.AddAttribute(20, "b-8guntta8sn");
                    __builder2.AddContent(21, Galdelin.Kiosk.CommonExtentions.Format.ToStringHelper.ToMoneyString(PayCommission, "C2"));
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
