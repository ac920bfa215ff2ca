/*
 * Reads the message-poller interval from the kiosk properties and builds a MessagePoller with it.
 * The poller is then started at once inside the constructor. Start, stop and async disposal are
 * forwarded to the poller, so whoever owns the wrapper controls how long the poller lives.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers.Wrappers;

public class MessagePollerWrapper : IAsyncDisposable
{
	public IBasePoller Poller { get; private set; }

	public MessagePollerWrapper(
		IServiceProvider serviceProvider,
		ILogger<MessagePoller> logger,
		IPollerService pollerService,
		IAppUIManager uIManager, 
		IMediator mediator, 
		IClienveldeNixsContext paymentsContext,
		IKioskPropertyProvider kioskPropertyProvider)
	{
		// The same number of seconds becomes the polling interval and the time each message box
		// stays on screen.
		var interval = kioskPropertyProvider.GetInt(KioskPropertyKeys.MessagePollerTimeout);

		Poller = new MessagePoller(serviceProvider, logger, pollerService, uIManager, mediator, paymentsContext, interval);

		// Blocks until the start completes, so the poller is already running when construction
		// returns.
		TaskHelper.RunSync(Poller.StartAsync());
	}

	public Task StartAsync(CancellationToken cancellationToken = default) => Poller.StartAsync(cancellationToken);

	public Task StopAsync() => Poller.StopAsync();

	/// <summary>
	/// Disposes the poller, which IBasePoller makes IAsyncDisposable.
	/// </summary>
	public ValueTask DisposeAsync() => Poller.DisposeAsync();
}
