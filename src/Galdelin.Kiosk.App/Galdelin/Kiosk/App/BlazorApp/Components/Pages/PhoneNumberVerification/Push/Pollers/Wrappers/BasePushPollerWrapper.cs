/*
 * Common base for the push-poller wrappers. Subclasses assign Poller in their constructors, and
 * these members forward start, stop and dispose to it, so Poller must be set before any of them is
 * called.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers.Wrappers
{
    public class BasePushPollerWrapper : IAsyncDisposable
    {
        public IBasePoller Poller { get; protected set; }

        public Task StartAsync(CancellationToken cancellationToken = default)
        {
            return Poller.StartAsync(cancellationToken);
        }

        public Task StopAsync()
        {
            return Poller.StopAsync();
        }

        public virtual async ValueTask DisposeAsync()
        {
            await Poller.DisposeAsync();
        }
    }
}
