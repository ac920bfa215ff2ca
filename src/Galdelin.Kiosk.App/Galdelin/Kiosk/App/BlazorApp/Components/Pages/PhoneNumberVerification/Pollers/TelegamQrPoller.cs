/*
 * Polls the service for the status of Telegram-based client identification and reacts once the
 * service reports that the confirmation code went out through Telegram. The base class builds the
 * request, and this class adds CnsId to it. When a response names Telegram as the code sender, the
 * sender is saved in the payments context's global variables and the messenger code entry page is
 * loaded. Any other sender leaves the page as it is. The UI manager is resolved from the service
 * provider instead of being passed to the constructor.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers;

public class TelegamQrPoller : ClientIdentificationPollerBase<TelegramIdentifcationRequest, TelegramIdentifcationResponse>
{
	protected readonly ILogger<BasePoller<TelegramIdentifcationRequest, TelegramIdentifcationResponse>> Logger;
	protected IAppUIManager UIManager;

	public TelegamQrPoller(IServiceProvider serviceProvider,
		ILogger<TelegamQrPoller> logger,
		IRequisitesValidator requisitesValidator,
		IClienveldeNixsContext paymentsContext,
		IPollerClient<TelegramIdentifcationRequest, TelegramIdentifcationResponse> pollerClient,
		int interval) : base(serviceProvider, logger, requisitesValidator, paymentsContext, pollerClient, interval)
	{
		UIManager = ServiceProvider.GetRequiredService<IAppUIManager>();
		Logger = logger;
	}

	protected override Task ReceivePollResponse(TelegramIdentifcationResponse response)
	{
		base.ReceivePollResponse(response);

		var codeSender = response.CodeSender;
		// Only the Telegram sender triggers a page change; every other value falls through to the
		// default branch and changes nothing.
		switch (codeSender)
		{
			case Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification.CodeSender.Telegram:
				Logger.LogInformation("Клієнту надіслано код підтвердження в Telegram, переходимо на сторінку введення коду.");

				// Stored before the page is loaded so that the value is already set when the code
				// entry page opens.
				PaymentsContext.GlobalVariables.SetValue("CodeSender", response.CodeSender);
				UIManager.LoadMessengerSmsConfirmAfterCallPage(true);				

				return Task.CompletedTask;
			default:
				break;
		}

		return Task.CompletedTask;
	}

	protected override async Task<TelegramIdentifcationRequest> GetPollRequest()
	{
		var request = await base.GetPollRequest();
		// Adds CnsId to the request that the base class built.
		request.CnsId = CnsId;
		return request;
	}
}
