/*
 * Polls for the customer's answer to an TelriRen push, typed to the TelriRen request and response
 * contracts. The constructor passes the shared services, client and interval to BasePushPoller. It
 * keeps the UI manager and mediator for its own use. Then it points the base's request and
 * response hooks at the inherited poll handlers.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers;

public class TelrirenPushPoller : BasePushPoller<TelriRenPushRequest, TelriRenPushResponse>
{
    protected IAppUIManager         UIManager { get; init; }
    protected IMediator Mediator { get; init; }

    public TelrirenPushPoller(
        IServiceProvider serviceProvider,
        ILogger<TelrirenPushPoller> logger,
        IPollerClient<TelriRenPushRequest, TelriRenPushResponse> pollerClient,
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
        
        // Hooks the inherited GetPollRequest and ReceivePollResponse into the base, so each poll
        // builds its request and handles the reply through them.
        GetRequest = GetPollRequest;
        ReceiveMessage = ReceivePollResponse;
    }
}
