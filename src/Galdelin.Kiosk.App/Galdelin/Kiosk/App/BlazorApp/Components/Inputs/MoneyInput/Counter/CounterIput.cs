/*
 * Shows a money amount as a tappable button. Once tapped, the button takes keyboard input and
 * marks itself active, taking the active state over from any counter the input mediator currently
 * holds. Its classes reflect whether the amount is zero, flagged by HasError, or active, and an
 * optional currency label follows the value.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput.Counter
{
    public class CounterIput : BaseMoneyInput
    {
        [Parameter] public bool HasError { get; set; }
        [Parameter] public bool UseСurrency { get; set; }

        /// <summary>
        /// A zero amount counts as both empty and an error, even when HasError is false, so an
        /// untouched counter is highlighted. For example, MoneyInput 0 while active yields empty,
        /// error and active.
        /// </summary>
        public string GetClasses()
        {
            string classValue = string.Empty;

            var isEmptyMoney = MoneyInput == 0;
            if(isEmptyMoney)
                classValue = CssHelper.Combine(classValue, "empty");

            if (HasError || isEmptyMoney)
                classValue = CssHelper.Combine(classValue, "error");

            if (IsActive)
                classValue = CssHelper.Combine(classValue, "active");

            return classValue;
        }

        /// <summary>
        /// Activation runs before the base click handling, so the base handler already sees this
        /// counter as active.
        /// </summary>
        protected override async Task OnClickHandler()
        {
            await ActivateInput();
            await base.OnClickHandler();
        }

        /// <summary>
        /// Does nothing when there is no mediator. Otherwise it clears the active flag on the
        /// counter the mediator holds, which may be this one, before subscribing the keyboard and
        /// activating this counter, so two counters are not shown active at once.
        /// </summary>
        public override async Task ActivateInput()
        {
            if(InputMediator != null)
            {
                if(InputMediator.Input is CounterIput counter)
                    await counter.SetIsActive(false);

                SubscribeKeyboard();
                await SetIsActive(true);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", CssHelper.Combine("counter-input value-text truncate", GetClasses(), CssClass));
            builder.AddAttribute(2, "disabled", Disabled);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickHandler));
            builder.AddAttribute(4, "b-wl0qsktn48");

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "b-wl0qsktn48");
            builder.AddContent(7, ContentValue);
            builder.CloseElement();

            // The currency label is translated text with a fixed default, rendered after the
            // amount inside the same button.
            if (UseСurrency)
            {
                builder.OpenComponent<Translate>(8);
                builder.AddComponentParameter(9, "CssClass", "currency-label");
                builder.AddComponentParameter(10, "Uid", 2671);
                builder.AddComponentParameter(11, "DefaultValue", "грн");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
