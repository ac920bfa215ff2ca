/*
 * Page logic for the card/IBAN top-up page, split across several partial files. Here it fixes the
 * route, turns off the base class's posting state on Next, and says what happens on Next and Back.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.GroupedInputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Iban;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Domain;
using Galdelin.Kiosk.App.BlazorApp.Domain.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.Forms.Models;
using Galdelin.Kiosk.App.BlazorApp.State.Extensions;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard.CombinedCreditCardImpl
{
    public partial class CreditCardVM : LocalizedBlazorPage<CreditCardVM>, ICreditCardVm
    {
        protected override string PageRoutePath => "CombinatedCreditCard/CreditCard";

        protected override bool SetServicePostingStateOnNext => false;

        /// <summary>
        /// Next only stores the entered card, IBAN or phone details via SaveEnteredData and always
        /// returns true, so nothing on this page can block the move forward.
        /// </summary>
        protected override async Task<bool> ProcessNextAsync()
        {
            SaveEnteredData();
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// The posting state is reset before navigating, so returning to the previous page starts
        /// from a clean state.
        /// </summary>
        protected override void OnBackNavigation()
        {
            ResetServicePostingState();
            Router.NavigateBack(true);
        }
    }
}
