/*
 * Polls the server to learn whether the customer confirmed a push in their bank app. Each request
 * is built from the payments context, and each response is applied to the current payment. The
 * constructor gives the base poller GetPollRequest and ReceivePollResponse as its request builder
 * and response handler. A response either asks for another method, which opens an error popup, or
 * carries variables, a confirmation flag and a client id that are written into the current
 * payment. A confirmation also clears the in-process identification flag, fills the client
 * confirmation and starts requisites validation.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Interfaces.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Push.Pollers
{
    public class BasePushPoller<Request, Response> : BasePoller<Request, Response>
        where Request : class, IBasePollRequest, new()
        where Response : class, IBasePollResponce
    {
        protected IRequisitesValidator RequisitesValidator;
        protected IClienveldeNixsContext PaymentsContext;
        /// <summary>
        /// Read on every access, so it follows whichever payment is the context's current item at
        /// that moment, not the one current at construction.
        /// </summary>
        protected IClienveldeNix CurrenveldeNix => PaymentsContext.CurrentItem;
        private long? _cnsId;
        /// <summary>
        /// Caches the client id on first read. If the context has none, _cnsId stays null and 0 is
        /// returned, so the context is asked again on the next read. ReceivePollResponse replaces
        /// the cache with any nonzero id from the server.
        /// </summary>
        protected long CnsId => _cnsId ?? (_cnsId = PaymentsContext.ClientCnsId) ?? 0;
        protected IUIManager _uiManager;

        public BasePushPoller(IServiceProvider serviceProvider, 
            ILogger<BasePushPoller<Request, Response>> logger,
            IRequisitesValidator requisitesValidator,
            IClienveldeNixsContext paymentsContext,
            IPollerClient<Request, Response> pollerClient,
            int interval)
            : base(serviceProvider, logger, pollerClient, interval)
        {
            RequisitesValidator = requisitesValidator;
            PaymentsContext = paymentsContext;
            // The UI manager is resolved from the service provider instead of being a constructor
            // parameter.
            _uiManager = serviceProvider.GetRequiredService<IUIManager>();

            GetRequest = GetPollRequest;
            ReceiveMessage = ReceivePollResponse;
        }

        protected virtual Task ReceivePollResponse(Response response)
        {
            if (response.NeedSelectOtherMethod == true)
            {
                _uiManager.ShowPushIdentificationErrorPopup(20);
            }
            else
            {
                if (!response.Variables.IsEmpty())
                {
                    foreach (var variable in response.Variables)
                    {
                        CurrenveldeNix.Update(variable);
                    }
                }

                // Only an explicit true confirms. Here client_cns_id is written even when the
                // response id is 0; it is written again below when nonzero.
                if (response.ClientConfirmed == true)
                {
                    Logger.LogInformation("Клієнта ідетифіковано.");
                    CurrenveldeNix.IsClientConfirmed = response.ClientConfirmed;
                    CurrenveldeNix.Update("client_cns_id", response.ClientCnsId, Data.Enums.VariableType.Long);
                    CurrenveldeNix.Update("client_confirmed", "1", Data.Enums.VariableType.Int);
                    PaymentsContext.GlobalVariables.RemoveVariable("InProcessIdentificationForChangeService");
                    PaymentsContext.FillClientConfirmation();
                    RequisitesValidator.BeginValidate();
                }

                if (response.ClientCnsId != 0)
                {
                    CurrenveldeNix.Update("client_cns_id", response.ClientCnsId, Data.Enums.VariableType.Long);
                    _cnsId = response.ClientCnsId;
                }
            }

            return Task.CompletedTask;
        }

        protected virtual Task<Request> GetPollRequest()
        {
            Request request = new()
            {
                PayId = CurrenveldeNix.PaymentId,
                PayIds = PaymentsContext.ClienveldeNixs.Select(x => x.PaymentId)
            };

            return Task.FromResult(request);
        }
    }
}
