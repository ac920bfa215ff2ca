/*
 * Popup model that carries the id of the payment to be withdrawn.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.AreYouSureYouWantARefund;

public class AreYouSureYouWantARefundModel : BasePopupModel
{
    public long PayId { get; set; }
}
