/*
 * Polls for the customer's answer to a Vostok Bank push, using the BankVostok request and response
 * contracts. The constructor forwards the common dependencies and intervalSeconds to
 * BasePushPoller. It keeps the UI manager and mediator as protected properties. Last, it connects
 * the base's request and response hooks to GetPollRequest and ReceivePollResponse.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.BankVostok;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers;

public class BankVostokPushPoller : BasePushPoller<BankVostokPushRequest, BankVostokPushResponse>
{
    protected IAppUIManager         UIManager { get; init; }
    protected IMediator Mediator { get; init; }

    public BankVostokPushPoller(
        IServiceProvider serviceProvider,
        ILogger<BankVostokPushPoller> logger,
        IPollerClient<BankVostokPushRequest, BankVostokPushResponse> pollerClient,
        IRequisitesValidator requisitesValidator,
        IAppUIManager uIManager,
        IMediator mediator,
        IClienveldeNixsContext paymentsContext,
        int intervalSeconds)
        : base(serviceProvider, logger, requisitesValidator,
            paymentsContext, pollerClient, intervalSeconds)
    {
        UIManager = uIManager;
        Mediator = mediator;
        PaymentsContext = paymentsContext;
        
        // The hooks are assigned after the base constructor has run, so each poll builds its
        // request and handles its reply through these handlers.
        GetRequest = GetPollRequest;
        ReceiveMessage = ReceivePollResponse;
    }
}
