/*
 * Model for the commission warning pop-up, adding the callback run when the customer picks the
 * banks button.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashToCardWithCommissionWarn;

public class CashToCardWithCommissionWarnModel : BasePopupModel
{
    public EventCallback OnBanks { get; set; }
}
