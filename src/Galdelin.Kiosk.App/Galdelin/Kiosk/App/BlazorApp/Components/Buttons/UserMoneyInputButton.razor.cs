/*
 * Shows the amount the user entered on a MainButton, formatted with the "C2" format, and marks its
 * state through CSS classes. "empty" is added for a zero or negative amount. "error" is added when
 * an amount is required but not yet entered. The derived properties below are also used by the
 * commission variant that inherits from this class.
 */
using Galdelin.Kiosk.CommonExtentions.Format;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Buttons
{
    public class UserMoneyInputButton : BaseButton
    {
        [Parameter]
        public decimal? UserMoneyInput { get; set; }

        [Parameter]
        public bool EnterSumRequired { get; set; } = false;

        [Parameter]
        public bool IsRest { get; set; } = false;

        /// <summary>
        /// A rest payment counts as entered even without an amount. Otherwise the value must be
        /// present and above zero, so null, 0 and -5 all count as not entered.
        /// </summary>
        public bool IsAmountEntered
        {
            get
            {
                if (IsRest) return true;
                return UserMoneyInput.HasValue && UserMoneyInput.Value > 0m;
            }
        }


        /// <summary>
        /// Example: EnterSumRequired true, UserMoneyInput null and IsRest false give
        /// IsAmountEntered false, so this returns true and the error class is added.
        /// </summary>
        public bool IsHilighted
        {
            get
            {
                return EnterSumRequired && !IsAmountEntered;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // This is a lifted comparison, so a null amount yields false. "empty" therefore
                // appears only for 0 or below, while null still triggers "error" when an amount is
                // required.
                return UserMoneyInput <= 0m;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Galdelin.Kiosk.App.BlazorApp.Components.Buttons.MainButton>(0);
            __builder.AddComponentParameter(1, "CssClass", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(global::Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.Combine("btn-base btn-page-size btn-communal-amount-enter", CssClass, Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.IfTrue(IsEmpty, "empty"), Galdelin.Kiosk.App.BlazorApp.Helpers.CssHelper.IfTrue(IsHilighted, "error"))));
            __builder.AddComponentParameter(2, "OnClickAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OnClickAction)));
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(4, Galdelin.Kiosk.CommonExtentions.Format.ToStringHelper.ToMoneyString(UserMoneyInput, "C2"));
            }
            ));
            __builder.CloseComponent();
        }
    }
}
