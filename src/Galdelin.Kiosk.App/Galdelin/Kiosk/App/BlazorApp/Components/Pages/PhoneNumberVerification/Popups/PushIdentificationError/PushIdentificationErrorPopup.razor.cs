/*
 * Tells the customer that the in-app confirmation request failed, showing the current payment's
 * phone number. Whether the customer presses the button or the popup times out, it logs the cause
 * and sends them to the phone verification page through the pre-validator with the same arguments.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Popups.PushIdentificationError;

public partial class PushIdentificationErrorPopup : PopupBase<PushIdentificationErrorModel>
{
    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    [Inject]
    protected IPageRouterPreValidator PreValidator { get; set; }

    /// <summary>
    /// Read anew on each access, so the popup always shows the context's current payment.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    private async Task SelectOtherMethod()
    {
        Logger.LogInformation("Перехід на інший метод ідентифікації.");

        await PreValidator.LoadFinTelVerificationPage(true, false);
    }

    /// <summary>
    /// Runs the same navigation as the button, so an idle customer reaches the same page.
    /// </summary>
    public override async Task OnTimeout()
    {
        Logger.LogInformation("Перехід на інший метод ідентифікації по таймауту.");

        await PreValidator.LoadFinTelVerificationPage(true, false);
    }
}
