/*
 * Popup model for the card-transfer screen; it adds nothing to BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.CashToCard
{
    public class SelectCreditCardServiceModel : BasePopupModel
    {
    }
}
