/*
 * Model for the cancel-confirm pop-up, adding the callback run when the customer declines
 * cancelling or closes the pop-up.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.CashDeskCancelConfirm;

public class CashDeskCancelConfirmPopupModel : BasePopupModel
{
    public EventCallback OnReject { get; set; }
}
