/*
 * Fetches the payment methods allowed for a terminal serial from the update API. It writes them
 * and the terminal's own payment method id to the local database, then refreshes the payment
 * method mapping. Every failure, whether an error response or a thrown exception, ends in a failed
 * result with count zero and a message, so callers never get an exception from it.
 */
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Processing.Domain.Features;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Interfaces.DB;
using Utilities.ExtensionHelpers;

namespace Garvifen.Dispatcher.Infrastructure.Features
{
    public class UpdatePaymentMethodsDomainCommand :IUpdatePaymentMethodsDomainCommand
    {
        private readonly ILogger<UpdatePaymentMethodsDomainCommand> Logger;
        private readonly IDBPaymentMethodManager _dbManager;
        private readonly IUpdatesApiClient _client;
        private readonly Galdelin.Kiosk.Common.Interfaces.ClientService.IPaymentMethodTypeManager _paymentMethodTypeManager;
        private readonly AutoMapper.IMapper _mapper;

        public UpdatePaymentMethodsDomainCommand(ILogger<UpdatePaymentMethodsDomainCommand> _logger,
            IUpdatesApiClient updatesApiClient, IDBPaymentMethodManager dBPaymentMethodManager,
            Galdelin.Kiosk.Common.Interfaces.ClientService.IPaymentMethodTypeManager paymentMethodTypeManager
            ,AutoMapper.IMapper mapper)
        {
            Logger = _logger;
            _client = updatesApiClient;
            _dbManager = dBPaymentMethodManager;
            _paymentMethodTypeManager = paymentMethodTypeManager;
            _mapper = mapper;
        }

      /// <summary>
      /// The result count is whatever the database manager returns. It stays zero when the API
      /// sends no method types, and the stored id is left unchanged when PosPayMethodId is null.
      /// </summary>
      public async Task<DomainCommandResult<int>> ExecuteAsync(string newPosSerial, CancellationToken token)
        {
            try
            {
                Logger.LogInformation("GeveldeNixMethods... Pos Serial = " +newPosSerial);

                var response = await _client.GeveldeNixMethodsAsync(newPosSerial,token);
                // The status code and raw body go only to the log; the caller gets just
                // ErrorInfo.Message.
                if (response.Error)
                {
                    Logger.LogError(response.ErrorInfo.StatusCode + " " + response.ErrorInfo.RawResponse);
                    return new DomainCommandResult<int>(false, 0, response.ErrorInfo.Message);
                }

                Logger.LogInformation(
                    $"GeveldeNixMethods completed. Отримано {response.Data.PaymentMethodTypes.Count} методів, " +
                    $"PosPaymentMethodId = {response.Data.PosPayMethodId}");

                int updatedCounter = 0;
                if (!response.Data.PaymentMethodTypes.IsEmpty())
                {
                    updatedCounter = _dbManager.UpdatePaymentMethodTypes(_mapper.Map<List<Galdelin.Kiosk.Data.Model.Payments.PaymentMethodType>>(response.Data.PaymentMethodTypes)!);
                   
                }

                if (response.Data.PosPayMethodId is not null)
                {
                    _dbManager.UpdatePosPaymentMethodId(response.Data.PosPayMethodId.Value);

                }
                // This runs after both database writes, and also when neither ran, so every
                // successful response triggers a refresh.
                _paymentMethodTypeManager.RefreshMappingData();
                
                return new DomainCommandResult<int>(true, updatedCounter);
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace. A cancelled token also lands
                // here and becomes a failed result.
                Logger.LogError(ex.Message);
                return new DomainCommandResult<int>(false, 0, ex.Message);
            }
            
        }
    }
}
