/*
 * Carries the held payment shown in the details panel and the verification result that decides
 * whether methods are listed.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Context.Data;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.InfoPages.PaymentInfoResult;

public class PaymentInfoResultPageParams : PageParams
{
    public IClienveldeNix Payment { get; set; }
    
    public VerificationCheckDataResult Verification { get; set; }
}
