/*
 * Shared base for push-confirmation pages. It reads the push timeout and polling interval from
 * kiosk properties, disposes the page's poller before the base page, and handles switching to
 * another identification method. A subclass supplies the poller by overriding Poller.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Base;
public class BasePushPage : ClientIdentificationEnterPage
{
    public override int Timeout => 250;
    protected virtual BasePushPollerWrapper Poller { get; }

    /// <summary>
    /// Read from KioskPropertyProvider on every access, falling back to 120 and 5 when they are not
    /// set.
    /// </summary>
    public int PushIdentificationTimeout => KioskPropertyProvider.GetInt(KioskPropertyKeys.PushIdentificationTimeout, 120);
    public int PushPollingInterval => KioskPropertyProvider.GetInt(KioskPropertyKeys.PushPollingInterval, 5);

    public override async ValueTask DisposeAsync()
    {
        if (Poller != null)
        {
            await Poller.DisposeAsync();
        }
        await base.DisposeAsync();
    }
    
    protected async Task ChooseAnotherMethodClick()
    {
        Logger.LogInformation("Клієнт обрав інший спосіб ідентифікації.");
        
        // While a poll is in flight, navigation is deferred to a background task so the click
        // handler returns at once.
        if (Poller.Poller.IsPolling)
        {
            Logger.LogInformation("PushPoller в очікуванні відповіді від сервера...");
            _ = Task.Run(async () =>
            {
                // Waits for the current poll to finish, with 20000 as the limit. It then skips
                // navigation if that poll or the payment variables show the client as confirmed.
                await Poller.Poller.WaitPollProcessEvent(20000);
                if (ClienveldeNixsContext.IsClientConfirmed || ClienveldeNix.HasVariable("client_confirmed", "1"))
                {
                    Logger.LogInformation("Ідентифіковано через Push, не потрібно іншого способу ідентифікації.");
                    return;
                }
                await PagePreValidator.LoadFinTelVerificationPage(usePush: false);
            });
            return;
        }
        await PagePreValidator.LoadFinTelVerificationPage(usePush: false);
    }
}
