/*
 * Adds a nullable, bindable money value on top of the inherited money input and reports each
 * change of the amount to the parent.
 */
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.MoneyInputs;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.MoneyInput
{
    public class BaseMoneyInput : UserMoneyInput
    {
        [Parameter] public decimal? MoneyInputValue { get; set; }

        [Parameter] public EventCallback<decimal?> MoneyInputValueChanged { get; set; }

        [Parameter] public EventCallback<bool> DisabledChanged { get; set; }
        /// <summary>
        /// The base update runs first so that MoneyInput holds the new amount. Zero is then mapped
        /// to null: 150.50 stays 150.50, while 0 becomes null, so a bound field reads as empty. The
        /// change is reported synchronously.
        /// </summary>
        protected override void SetMoneyInput(decimal value)
        {
            base.SetMoneyInput(value);
            MoneyInputValue = MoneyInput != 0 ? MoneyInput : null;

            MoneyInputValueChanged.SafeInvokeSync(MoneyInputValue);
        }

        public override async Task<bool> Add(string value)
        {
            return await base.Add(value);
        }
    }
}
