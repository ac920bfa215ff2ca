/*
 * Asks the payments server for limits on a set of client payments, then writes what the server
 * granted into the shared payments context that all callers read. The expected order is
 * GetLimitsAsync, then HandleIsVerificationAllowed, which stores the verification id and methods,
 * then HandleSetVerificationLimits, which fills in the total and per-category limits, and finally
 * Passed, which applies each payment's override maximum. All state lives in ClienveldeNixsContext,
 * and this class keeps none of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Processing;
using Interfaces;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.Processing.Verifications
{
    /// <summary>
    /// Registered as a singleton in Bootstrap, so one instance serves every payment and reaches
    /// payment data only through the context.
    /// </summary>
    public class VerificationProcess : IVerificationProcess
    {
        private readonly ILogger<VerificationProcess> _logger;

        protected IPaymentsApiClient PaymentsApiClient { get; init; }
        protected IClienveldeNixsContext ClienveldeNixsContext { get; init; }
        /// <summary>
        /// Read from the context on every access, so it follows whichever payment is current at the
        /// moment, not the one that was current at construction.
        /// </summary>
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

        public VerificationProcess(ILogger<VerificationProcess> logger,
            IPaymentsApiClient paymentsApiClient,
            IClienveldeNixsContext clienveldeNixsContext)
        {
            _logger = logger;
            PaymentsApiClient = paymentsApiClient;
            ClienveldeNixsContext = clienveldeNixsContext;
        }

        /// <summary>
        /// Mirrors the context's IsDefaultState each time it is read; this class never sets it.
        /// </summary>
        public bool VerificationForAnExistingPayment => ClienveldeNixsContext.IsDefaultState;
        public bool DontValidateAfterComplete { get; set; }

        /// <summary>
        /// Возвращает данные о лимитах платежа
        /// </summary>
        /// <param name="clientServices">Список платежей для проверки</param>
        /// <param name="token">Токен отмены запроса</param>
        /// <returns>Информация о лимитах оплаты</returns>
        public Task<KioskApiResult<VerificationCheckDataResult>> GetLimitsAsync(
            IEnumerable<IClienveldeNix> clientServices,
            CancellationToken token = default)
        {
            // Each payment becomes a request item through GetUserServices, and the server task is
            // returned without being awaited, so any failure surfaces at the caller's await.
            return PaymentsApiClient.StartServiceVerificationAsync(GetUserServices(clientServices), token);
        }

        /// <summary>
        /// Проверяет, разрешена ли верификация
        /// </summary>
        /// <param name="response">Результат запроса</param>
        /// <returns>Проверка разрешена ли верификация</returns>
        public bool HandleIsVerificationAllowed(KioskApiResult<VerificationCheckDataResult> response)
        {
            // Requires response.Data to be non-null, because it is passed on and dereferenced
            // without a check.
            return HandleIsVerificationAllowed(response.Data);
        }

        /// <summary>
        /// Проверяет, разрешена ли верификация
        /// </summary>
        /// <param name="verification">Информация о верификации</param>
        /// <returns>Проверка разрешена ли верификация</returns>
        public bool HandleIsVerificationAllowed(VerificationCheckDataResult verification)
        {
            var verificationAllowed = verification.VerificationAllowed;

            // On a denial nothing is written, and the context keeps whatever verification data it
            // already held.
            if (!verificationAllowed)
            {
                return false;
            }

            // Only the allowed path records the server-issued verification id and methods in the
            // shared context.
            ClienveldeNixsContext.SaveVerification(verification.VerificationId, verification.VerificationMethods);
            return true;
        }

        /// <summary>
        /// Установка лимитов на оплату
        /// </summary>
        /// <param name="response">Результат запроса</param>
        /// <returns>Проверка разрешена ли верификация</returns>
        public bool HandleSetVerificationLimits(KioskApiResult<VerificationCheckDataResult> response)
        {
            return HandleSetVerificationLimits(response.Data);
        }

        /// <summary>
        /// Установка лимитов на оплату
        /// </summary>
        /// <param name="verification">Данные с результатом об обработке лимитов оплаты</param>
        /// <returns>Проверка разрешена ли верификация</returns>
        public bool HandleSetVerificationLimits(VerificationCheckDataResult verification)
        {
            var services = verification.VerifiedServices;
            var verificationAllowed = verification.VerificationAllowed;

            if (!verificationAllowed)
            {
                return false;
            }

            // Each server category becomes a limit group: MaxPaySum becomes PayMaxOverride, and
            // each id in PaymentsLimitGroup is resolved through the context indexer. For example,
            // a category {MaxPaySum 15000, group [p1, p2]} yields one group with override 15000
            // holding context[p1] and context[p2].
            var categoryLimits = verification.CategoriesLimits
                .Select(x => new ClientServiceVerificationLimitGroup
                {
                    PayMaxOverride = x.MaxPaySum,
                    PaymentsLimitGroup = x.PaymentsLimitGroup.Select(p => ClienveldeNixsContext[p]).ToList()
                })
                .ToList();

            // VerificationInfo is dereferenced without a null check, so it must already be set on
            // the context when this runs. The total and the groups replace earlier values rather
            // than merging with them.
            ClienveldeNixsContext.VerificationInfo!.TotalPayMax = verification.TotalPayMax;
            ClienveldeNixsContext.VerificationInfo.CategoriesLimits = categoryLimits;

            if (ClienveldeNixsContext.IsVerified || ClienveldeNixsContext.VerificationInfo != null)
            {
                // Stores the string "True", the result of bool.ToString(), under
                // DoNotCloseKioskLock on the current payment only.
                ClienveldeNix.Update("DoNotCloseKioskLock", true.ToString());
            }
            
            return true;
        }

        /// <summary>
        /// Действия при успешной верификации
        /// </summary>
        public void Passed()
        {
            // Only a flag that already has a value is reset to false, so a null flag stays null
            // and remains distinct from false.
            if (ClienveldeNixsContext.ServerAllowedVerification.HasValue)
            {
                ClienveldeNixsContext.ServerAllowedVerification = false;
            }

            // Every payment in the context is marked as passed, not only the current one.
            foreach (var service in ClienveldeNixsContext.ClienveldeNixs)
            {
                service.VerificationPassed = true;

                // Payments with no override keep their maximum. When an override exists, it is
                // written to ServiceData.PayMax and also passed to SetPayMax.
                if (service.PayMaxOverride.HasValue)
                {
                    service.ServiceData.PayMax = service.PayMaxOverride.Value;
                    service.SetPayMax(service.PayMaxOverride.Value);
                }
            }
        }

        /// <summary>
        /// Builds one request item per payment with its ids, its current min and max from
        /// ServiceData, its payment method and its requisites string. ToList enumerates the source
        /// once, before the server call.
        /// </summary>
        private static List<UserServiceVerification> GetUserServices(IEnumerable<IClienveldeNix> clientServices)
        {
            return clientServices
                .Select(s => new UserServiceVerification
                {
                    PayId = s.PaymentId,
                    ServiceId = s.ServiceId,
                    CurrentPayMax = s.ServiceData.PayMax,
                    CurrentPayMin = s.ServiceData.PayMin,
                    PaymentMethodId = s.PaymentMethod,
                    PropsStr = s.RequisitesString
                }).ToList();
        }
    }
}
