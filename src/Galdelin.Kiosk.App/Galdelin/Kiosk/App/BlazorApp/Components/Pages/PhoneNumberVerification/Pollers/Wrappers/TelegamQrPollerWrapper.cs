/*
 * Reads the Telegram identification check interval from the kiosk properties and builds a
 * TelegamQrPoller with it. The poller is started synchronously inside the constructor, so polling
 * begins as soon as the wrapper exists. Start, stop and async disposal are forwarded to the
 * poller. The poller gets its UI manager from the service provider.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Interfaces.Providers;
using MediatR;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers.Wrappers;

public class TelegamQrPollerWrapper : IAsyncDisposable
{
	public IBasePoller Poller { get; private set; }

	public TelegamQrPollerWrapper(
		IServiceProvider serviceProvider,
		ILogger<TelegamQrPoller> logger,
		IRequisitesValidator requisitesValidator,
		IPollerService pollerService,
		IAppUIManager uIManager,
		IMediator mediator,
		IClienveldeNixsContext paymentsContext,
		IKioskPropertyProvider kioskPropertyProvider)
	{
		var interval = kioskPropertyProvider.GetInt(KioskPropertyKeys.TelegramIdentificationCheckInterval);

		// The poller service is passed in as the poller client for Telegram identification
		// requests and responses.
		Poller = new TelegamQrPoller(serviceProvider, logger, requisitesValidator, paymentsContext, pollerService, interval);

		// Blocks until the start completes, so polling is already active when construction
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
