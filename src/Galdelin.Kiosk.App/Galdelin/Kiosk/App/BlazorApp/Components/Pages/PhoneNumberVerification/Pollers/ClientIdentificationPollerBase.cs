/*
 * Runs the identification poll loop for the current payment. The constructor hooks request
 * building and response handling into the base poller's delegates. Each request carries the
 * current payment ID plus all client payment IDs. Each response copies server variables onto the
 * current payment. When the server confirms the client, the payment is marked confirmed and
 * requisites validation starts. A non-zero CNS ID is stored on the payment and cached.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Integration.Api.Poll;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Pollers
{
    public class ClientIdentificationPollerBase<Request, Response> : BasePoller<Request, Response>
        where Request : class, IBasePollRequest, new()
        where Response : class, IBasePollResponce
    {
        protected IRequisitesValidator RequisitesValidator;
        protected IClienveldeNixsContext PaymentsContext;
        /// <summary>
        /// This cache is null until a response brings a non-zero CNS ID or the context supplies
        /// one.
        /// </summary>
        private long? _cnsId;

        protected IClienveldeNix CurrenveldeNix => PaymentsContext.CurrentItem;
        /// <summary>
        /// Falls back to the context's ClientCnsId while the cache is null. If the context also has
        /// none, the result is 0 and the context is queried again on the next access.
        /// </summary>
        protected long CnsId => (_cnsId ??= PaymentsContext.ClientCnsId).GetValueOrDefault();

        public ClientIdentificationPollerBase(
            IServiceProvider serviceProvider,
            ILogger<ClientIdentificationPollerBase<Request, Response>> logger,
            IRequisitesValidator requisitesValidator,
            IClienveldeNixsContext paymentsContext,
            IPollerClient<Request, Response> pollerClient,
            int interval)
            : base(serviceProvider, logger, pollerClient, interval)
        {
            RequisitesValidator = requisitesValidator;
            PaymentsContext = paymentsContext;
            // Both delegates must be set here, since the base poller calls them to build each
            // request and to handle each response.
            GetRequest = GetPollRequest;
            ReceiveMessage = ReceivePollResponse;
        }

        #region Protected
        protected virtual Task ReceivePollResponse(Response response)
        {
            // Server variables are applied first, so the explicit updates below win on shared
            // names. For example, if Variables carries client_confirmed "0" but ClientConfirmed is
            // true, the payment ends with "1".
            if (!response.Variables.IsEmpty())
            {
                foreach (var variable in response.Variables)
                {
                    CurrenveldeNix.Update(variable);
                }
            }

            if (response.ClientConfirmed)
            {
                Logger.LogInformation("Клієнта ідетифіковано.");
                CurrenveldeNix.IsClientConfirmed = response.ClientConfirmed;
                CurrenveldeNix.Update("client_cns_id", response.ClientCnsId, VariableType.Long);
                CurrenveldeNix.Update("client_confirmed", "1");
                PaymentsContext.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                // The confirmation is filled only after client_confirmed and client_cns_id are set
                // on the payment, and validation starts last.
                PaymentsContext.FillClientConfirmation();
                RequisitesValidator.BeginValidate();
            }

            // This runs even without confirmation, so a known CNS ID is stored and cached while
            // the client is still unconfirmed. A zero ID never overwrites the cache.
            if (response.ClientCnsId != 0)
            {
                CurrenveldeNix.Update("client_cns_id", response.ClientCnsId, VariableType.Long);
                _cnsId = response.ClientCnsId;
            }

            return Task.CompletedTask;
        }
        protected virtual Task<Request> GetPollRequest()
        {
            Request request = new Request();
            request.PayId = CurrenveldeNix.PaymentId;
            // Select is deferred, so PayIds reflects ClienveldeNixs at the time it is enumerated,
            // not when the request is built.
            request.PayIds = PaymentsContext.ClienveldeNixs.Select(x => x.PaymentId);
            return Task.FromResult(request);
        }
        #endregion
    }
}
