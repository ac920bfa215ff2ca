/*
 * Polls the payment service for confirmation messages about the customer's current payment and
 * shows each non-empty message in an info message box. The constructor hands the base poller this
 * class's request builder and response handler. Each request names the current payment and every
 * payment in the context. The polling interval in seconds is also used as the message box's
 * display time.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers;

public class MessagePoller : BasePoller<ClientConfirmationRequest, ClientConfirmationMessage>
{
	protected IAppUIManager UIManager { get; init; }
	protected IMediator Mediator { get; init; }
	protected IClienveldeNixsContext PaymentsContext;

	/// <summary>
	/// Kept separately so the response handler can pass the same seconds value to the message box.
	/// </summary>
	private readonly int _interval;

	/// <summary>
	/// Null when the context has no current item; the request builder does not allow for that.
	/// </summary>
	protected IClienveldeNix? CurrenveldeNix => PaymentsContext.CurrentItem;

	public MessagePoller(
		IServiceProvider serviceProvider,
		ILogger<MessagePoller> logger,
		IPollerClient<ClientConfirmationRequest, ClientConfirmationMessage> pollerClient,
		IAppUIManager uIManager,
		IMediator mediator,
		IClienveldeNixsContext paymentsContext,
		int intervalSeconds) : base(serviceProvider, logger, pollerClient, intervalSeconds)
	{
		UIManager = uIManager;
		Mediator = mediator;
		PaymentsContext = paymentsContext;
		_interval = intervalSeconds;

		// Assigned after the base constructor has run, so the base poller only gets these handlers
		// at this point.
		GetRequest = GetPollRequest;
		ReceiveMessage = ReceivePollResponse;
	}

	protected virtual Task ReceivePollResponse(ClientConfirmationMessage response)
	{
		var needStopPoller = response.NeedEndPoll || response.ReturnToDefaultPage;

		// A null or empty message shows nothing, even when the response asks to return to the
		// default page.
		if (!string.IsNullOrEmpty(response.Message))
		{
			UIManager.ShowInfoMessageBoxWithTryTranslate(response.Message!, _interval, response.IsErrorMessage, response.ReturnToDefaultPage);
		}

		return Task.CompletedTask;
	}

	protected Task<ClientConfirmationRequest> GetPollRequest()
	{
		// The current payment must be set before polling starts, or the null-forgiving access
		// throws. The PayIds list from Select is deferred, so it reads the payments as they are
		// when it is enumerated.
		var request = new ClientConfirmationRequest
		{
			PayId = CurrenveldeNix!.PaymentId,
			PayIds = PaymentsContext.ClienveldeNixs.Select(x => x.PaymentId),
		};

		return Task.FromResult(request);
	}
}
