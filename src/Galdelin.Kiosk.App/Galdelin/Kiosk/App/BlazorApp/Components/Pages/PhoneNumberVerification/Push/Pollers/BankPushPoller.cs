/*
 * Polls for the customer's answer to a Bank push, bound to the Bank request and response
 * contracts. Construction passes the service provider, validator, payments context, client and
 * interval to BasePushPoller. It stores the UI manager and mediator here. It then assigns the
 * base's request builder and message receiver hooks to the inherited handlers.
 */
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers;

public class BankPushPoller : BasePushPoller<BankPushRequest, BankPushResponse>
{
    protected IAppUIManager         UIManager { get; init; }
    protected IMediator Mediator { get; init; }

    public BankPushPoller(
        IServiceProvider serviceProvider,
        ILogger<BankPushPoller> logger,
        IPollerClient<BankPushRequest, BankPushResponse> pollerClient,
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
        
        // Without these assignments, the base has no GetRequest or ReceiveMessage set from this
        // class for building polls and handling replies.
        GetRequest = GetPollRequest;
        ReceiveMessage = ReceivePollResponse;
    }
}
