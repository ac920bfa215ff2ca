/*
 * Popup model that extends BasePopupModel with a RefundConfirmOtpMehtod value, carried alongside
 * the base popup data.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.RefundPaymentData;
using static Garvifen.BusinessObjects.RefundPaymentData.RefundConfirmOtpMehtod;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.Refund.SmsCodeEnter;

public class SmsCodeEnterModel : BasePopupModel
{
    public RefundConfirmOtpMehtod ConfirmOtpMehtod { get; set; }
}
