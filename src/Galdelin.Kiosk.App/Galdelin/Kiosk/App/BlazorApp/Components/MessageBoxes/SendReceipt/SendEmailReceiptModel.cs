/*
 * Carries the payment id and optional batch id that SendEmailReceipt copies into its notification
 * request.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.SendReceipt
{
    public class SendEmailReceiptModel : BasePopupModel
    {
        public long MainPayId { get; set; }
        public int? BatchId { get; set; }
    }
}
