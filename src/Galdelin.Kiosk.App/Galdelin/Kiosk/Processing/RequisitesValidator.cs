/*
 * Checks the payment details of the current or a given payment on the kiosk. Public entry points
 * first run local checks: a pending verification prompt, duplicate details in the same service
 * group and the common category count limit. ValidateAsync then either asks the server through one
 * of three clients, chosen by request type, or, for services without online validation, waits for
 * the validation banner and reports success. A successful server reply is merged into the
 * payment's variables and applied as price, limits, commissions and service substitution. Progress
 * goes out through MediatR notifications and the UI manager, and all concurrent runs share two
 * counters and one replaceable cancellation source.
 */
using AutoMapper;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Processing.Notifications;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Exceptions;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.Common.Requests;
using Interfaces;
using Interfaces.Languages;
using Interfaces.Statistic;
using Interfaces.UI;
using Commission = Garvifen.BusinessObjects.Commission;
using GenericPageProperties = Garvifen.BusinessObjects.GenericPageProperties;
using StatisticTypes = Garvifen.BusinessObjects.Statistic.StatisticTypes;

namespace Galdelin.Kiosk.Processing
{
    /// <summary>
    /// Holds state shared by every call on the same instance: one cancellation source that Cancel
    /// replaces, a gate flag for page runs and a count of active runs.
    /// </summary>
    public class RequisitesValidator : IRequisitesValidator
    {
        private readonly ILanguageContext _languageContext;
        private readonly IPaymentsApiClient _paymentsApiClient;
        private readonly IPhoneNumberVerificationClient _phoneNumberVerificationClient;
        private readonly IClientFullNameService _clientFullNameService;
        private readonly IClienveldeNixsContext _clienveldeNixsContext;
        /// <summary>
        /// Resolved only on first access, either through PaymentsReceiver or in SetDepositedAmount,
        /// which reads the current denomination from it.
        /// </summary>
        private readonly Lazy<IPaymentsReceiver> _lazyPaymentsReceiver;
        private readonly IUIManager _uIManager;
        private readonly IMediator _mediator;
        private readonly IMapper _mapper;
        private readonly ILogger<RequisitesValidator> _logger;
        private readonly SettingsConfig.SettingsManager _settingsManager;
        private readonly IStatisticAccounter _statisticAccounter;
        private readonly IUniqueIdGenerator _uniqueIdGenerator;
        private readonly IAdProvider _adProvider;
        protected SettingsConfig.Settings Settings => _settingsManager.Settings;
        protected IPaymentsReceiver PaymentsReceiver => _lazyPaymentsReceiver.Value;
        public RequisitesValidator(
            ILanguageContext languageContext,
            IPaymentsApiClient paymentsApiClient,

            IClienveldeNixsContext clienveldeNixsContext,
            Lazy<IPaymentsReceiver> lazyPaymentsReceiver,
            IPhoneNumberVerificationClient phoneNumberVerificationClient,
            IClientFullNameService clientFullNameService,
            IUIManager uIManager,
            IMediator mediator,
            IMapper mapper,
            SettingsConfig.SettingsManager settingsManager,
            ILogger<RequisitesValidator> logger,
            IStatisticAccounter statisticAccounter,
            IUniqueIdGenerator uniqueIdGenerator, IAdProvider adProvider)
        {
            _adProvider = adProvider;
            _languageContext = languageContext;
            _paymentsApiClient = paymentsApiClient;

            _clienveldeNixsContext = clienveldeNixsContext;
            _lazyPaymentsReceiver = lazyPaymentsReceiver;
            _phoneNumberVerificationClient = phoneNumberVerificationClient;
            _clientFullNameService = clientFullNameService;
            _uIManager = uIManager;
            _mediator = mediator;
            _logger = logger;
            _mapper = mapper;
            _settingsManager = settingsManager;
            _statisticAccounter = statisticAccounter;
            _uniqueIdGenerator = uniqueIdGenerator;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Every run links its token to this source, so cancelling it stops all runs at once;
        /// Cancel then installs a new one so that later runs do not start cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Holds 1 while a validation that notifies the page is running and 0 otherwise; it is set
        /// by compare-exchange so that only one such run passes at a time.
        /// </summary>
        private int _pageValidationInProgress;
        /// <summary>
        /// Number of validations of any kind, silent ones included, that are currently inside the
        /// try block of ValidateAsync.
        /// </summary>
        private int _activeValidationsCount;

        /// <summary>
        /// Does nothing when no run is active, so a stray call keeps the current source. Errors
        /// raised while cancelling or disposing are logged, not thrown.
        /// </summary>
        public void Cancel()
        {
            try
            {
                if (!ValidationInProgress)
                {
                    return;
                }

                _logger.LogWarning("Скасування валідації...");
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// True while any run, page or silent, is between its increment and its decrement in
        /// ValidateAsync.
        /// </summary>
        public bool ValidationInProgress => Volatile.Read(ref _activeValidationsCount) > 0;

        private CancellationToken GetSharedToken()
        {
            try
            {
                return _cancellationTokenSource.Token;
            }
            catch (ObjectDisposedException)
            {
                // The source is disposed only after Cancel has cancelled it.
                return new CancellationToken(true);
            }
        }

        /// <summary>
        /// Shows the window, then runs the checks and validation in the background without waiting;
        /// the caller gets no result.
        /// </summary>
        public void BeginValidate()
        {
            _uIManager.ShowValidationWindow();
            _ = Task.Run(async () => await BeginValidateInternal());
        }

        /// <summary>
        /// Same flow as BeginValidate but awaitable and without showing the window first; the
        /// window appears only once ValidateAsync starts, so it stays hidden when BeforeValidate
        /// blocks the run.
        /// </summary>
        public Task BeginValidateAsync() => BeginValidateInternal();
        public void BeginValidate(ValidationParam validationParam, CancellationToken token = default)
        {
            _uIManager.ShowValidationWindow();
            // If the token is already cancelled, Task.Run never starts the work.
            _ = Task.Run(async () => await BeginValidateInternal(validationParam, token), token);
        }

        /// <summary>
        /// Runs the local checks first; the server is reached only when they pass.
        /// </summary>
        private async Task BeginValidateInternal(ValidationParam validationParam, CancellationToken token = default)
        {
            var showValidationWindow = await BeforeValidate();
            if (showValidationWindow == false)
                return;
            await ValidateAsync(validationParam, token);
        }

        private async Task BeginValidateInternal(CancellationToken token = default)
        {
            var showValidationWindow = await BeforeValidate();
            if (showValidationWindow == false)
                return;

            await ValidateAsync(token);
        }

        /// <summary>
        /// Returns false to stop the run before any server call: when verification is required,
        /// when the same details are already in the basket, or when the common category count limit
        /// is reached. The last two cases show a message box here.
        /// </summary>
        private async Task<bool> BeforeValidate()
        {
            // Blocks on the asynchronous check synchronously.
            if (_uIManager.CheckVerificationRequired().RunSync())
                return false;

            var serv = _clienveldeNixsContext.CurrentItem;
            // The nullable comparison is true only when ServiceData exists and explicitly forbids
            // duplicates; a null current item skips the check.
            if (serv?.ServiceData?.AllowDuplicatesPayments == false)
            {
                // Only the variables named in DetailsForCheckingDuplicates take part in the
                // comparison.
                List<string> variablesToCheck = serv.DetailsForCheckingDuplicates;
                var sevUserVars = serv.Variables.GetAll(x => variablesToCheck.Contains(x.Name));
                // Another payment in the same service group counts as a duplicate when each of its
                // variables that shares a name with these has the same value, compared as strings.
                // Example: a current acc_number of 123 against another payment with acc_number 123
                // blocks the add, while 124 does not.
                bool isServiceExist = _clienveldeNixsContext.ClienveldeNixs
                    .Where(x => x.ServiceGroupId == serv.ServiceGroupId && x != serv)
                    .Any(s => s.Variables.GetAll(x => sevUserVars.HasVariable(x.Name))
                        .All(p => sevUserVars.Any(v => v.Name == p.Name && v.Value.ToString() == p.Value.ToString())));
                
                if (isServiceExist)
                {
                    _logger.LogInformation("Сервіс із даними реквізитами вже додано.");
                    _uIManager.ShowInfoMessageBox(2366);
                    return false;
                }
            }

            if (!_clienveldeNixsContext.CheckCountCommonCategoryLimit(out var errorMessageLimit))
            {
                _uIManager.ShowInfoMessageBox(errorMessageLimit);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the server's category limit to an OutValidateArgs in place. On failure it writes
        /// the message to ValidateMessage and to the message_box_error_validation_message entry and
        /// sets ValidateResult to false. Both checks run only while ValidateResult is still true,
        /// so a server refusal keeps its own message.
        /// </summary>
        private void CheckCommonCategoryLimits(
            OutValidateArgs outValidateArgs,
            IClienveldeNix service = null)
        {
            if (outValidateArgs is null)
                return;

            service = service ?? _clienveldeNixsContext.CurrentItem;
            // A limit object is built only when the server sent FinMon data; otherwise the checks
            // run with null.
            var e = outValidateArgs.FinMonValidateArgs is null
                ? null
                : new CommonCategoryLimit(outValidateArgs.FinMonValidateArgs.CommonCategoryId, outValidateArgs.FinMonValidateArgs.PayMaxForCommonCatrgory, outValidateArgs.FinMonValidateArgs.FMPaymentsCount);

            string errorMessage = default;
            if (outValidateArgs.ValidateResult && !_clienveldeNixsContext.CheckCountCommonCategoryLimit(out errorMessage, e, service))
            {
                outValidateArgs["message_box_error_validation_message"] = outValidateArgs.ValidateMessage = errorMessage;
                outValidateArgs.ValidateResult = false;
            }
            else if (e is not null)
            {
                // The limit is stored when the count check passes or is skipped because
                // ValidateResult was already false; a failed count check leaves the stored limits
                // unchanged.
                _clienveldeNixsContext.UpsertCategoryLimit(e, service);
            }

            if (outValidateArgs.ValidateResult && !_clienveldeNixsContext.CheckAmountCommonCategoryLimit(out errorMessage, service))
            {
                outValidateArgs["message_box_error_validation_message"] = outValidateArgs.ValidateMessage = errorMessage;
                outValidateArgs.ValidateResult = false;
            }
        }

        /// <summary>
        /// Variant used after service substitution. Instead of editing the args, it stores the
        /// message as a variable on the payment and returns false at the first failed check. Unlike
        /// CheckCommonCategoryLimits it does not look at ValidateResult.
        /// </summary>
        private bool CheckCommonCategoryLimitsResult(OutValidateArgs e, IClienveldeNix service = null)
        {
            service = service ?? _clienveldeNixsContext.CurrentItem;
            var limit = e.FinMonValidateArgs is null
                ? null
                : new CommonCategoryLimit(e.FinMonValidateArgs.CommonCategoryId, e.FinMonValidateArgs.PayMaxForCommonCatrgory, e.FinMonValidateArgs.FMPaymentsCount);

            if (!_clienveldeNixsContext.CheckCountCommonCategoryLimit(out string errorMessage, limit, service))
            {
                service.Update("message_box_error_validation_message", errorMessage);
                return false;
            }
            else if (limit is not null)
            {
                _clienveldeNixsContext.UpsertCategoryLimit(limit, service);
            }

            if (!_clienveldeNixsContext.CheckAmountCommonCategoryLimit(out errorMessage, service))
            {
                service.Update("message_box_error_validation_message", errorMessage);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Silent runs publish no start notification.
        /// </summary>
        private Task OnValidationStartedAsync(ValidationParam validationParam, CancellationToken token)
        {
            if (validationParam.DoNotNotifyPage)
            {
                return Task.CompletedTask;
            }

            return _mediator.Publish(new RequisitesValidationStartedNotification(), token);
        }

        /// <summary>
        /// ValidationStateEndedNotification is published first for every run, silent or cancelled.
        /// Only page runs whose token is still live then mark the payment as validated and publish
        /// the success notification.
        /// </summary>
        private async Task OnValidationSuccessAsync(
            IClienveldeNix clienveldeNix,
            OutValidateArgs outValidateArgs,
            ValidationParam parameters,
            CancellationToken token)
        {
            await _mediator.Publish(new ValidationStateEndedNotification(), token);

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (parameters.DoNotNotifyPage)
            {
                return;
            }

            clienveldeNix.SetRequisitesValidationStatus(true);
            var validationEventArgs = new ValidationEventArgs(outValidateArgs, parameters);
            await _mediator.Publish(new RequisitesValidationSuccessNotification(validationEventArgs), token);
        }

        /// <summary>
        /// Used when the server answered but refused the details, or when the substitution failed.
        /// It records a Validations statistic with code 2, while OnValidationErrorAsync records
        /// code 1 for exceptions and empty replies; both then go through ValidationErrorAsync.
        /// </summary>
        private Task OnValidationCompletedFailed(
            IClienveldeNix clienveldeNix,
            OutValidateArgs outValidateArgs,
            ValidationParam parameters,
            CancellationToken token)
        {
            _statisticAccounter.Add(StatisticTypes.Validations, 2, 0);
            return ValidationErrorAsync(clienveldeNix, outValidateArgs, parameters, token);
        }

        private Task OnValidationErrorAsync(
            IClienveldeNix clienveldeNix,
            OutValidateArgs outValidateArgs,
            ValidationParam parameters,
            CancellationToken token)
        {
            _statisticAccounter.Add(StatisticTypes.Validations, 1, 0);
            return ValidationErrorAsync(clienveldeNix, outValidateArgs, parameters, token);
        }

        /// <summary>
        /// Mirror of OnValidationSuccessAsync: the state-ended notification always goes out, while
        /// the false validation status and the error notification are sent only for page runs that
        /// were not cancelled.
        /// </summary>
        private async Task ValidationErrorAsync(
            IClienveldeNix clienveldeNix,
            OutValidateArgs outValidateArgs,
            ValidationParam parameters,
            CancellationToken token)
        {
            await _mediator.Publish(new ValidationStateEndedNotification(), token);

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (parameters.DoNotNotifyPage)
            {
                return;
            }

            clienveldeNix.SetRequisitesValidationStatus(false);
            var validationEventArgs = new ValidationEventArgs(outValidateArgs, parameters);
            await _mediator.Publish(new RequisitesValidationErrorNotification(validationEventArgs), token);
        }

        /// <summary>
        /// Called from the finally block of ValidateAsync, so it runs for every outcome past the
        /// gate; the hand-off to the UI and the debug log happen only for page runs whose token is
        /// still live.
        /// </summary>
        private async Task OnValidationFinishedAsync(OutValidateArgs outValidateArgs,
            ValidationParam parameters,
            CancellationToken token)
        {
            await _mediator.Publish(new RequisitesValidationFinishedNotification(), token);

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (parameters.DoNotNotifyPage)
            {
                return;
            }

            var validationEventArgs = new ValidationEventArgs(outValidateArgs, parameters);
            await _uIManager.ValidationFinished(validationEventArgs);
            _logger.LogDebug("Валидация завершена");
        }

        /// <summary>
        /// Applies a successful server reply to the payment. Server variables are merged first,
        /// because every later step reads its keys from the merged set rather than from args. If
        /// the substitute service cannot be found or breaks the category limits, it reports a
        /// failed completion and returns early; otherwise it applies the remaining keys and reports
        /// success.
        /// </summary>
        private async Task<OutValidateArgs> ParseValidationResult(
            IClienveldeNix clienveldeNix,
            OutValidateArgs args,
            ValidationParam param,
            CancellationToken token)
        {
            var variables = clienveldeNix.Variables;
            variables.Update(args.Vars);

            // serv_id_override names the service to pay instead; it is looked up in the kiosk
            // database through MediatR.
            var servIdOverride = variables.TryGetIntValueFor("serv_id_override");
            if (servIdOverride.HasValue)
            {
                _logger.LogDebug("Обнаружен сервис для подмены {0}", servIdOverride);
                var servOverride = await _mediator.Send(new GetServiceById(servIdOverride.Value), token);
                if (servOverride is null)
                {
                    _logger.LogError("Подменный сервис отсутствует в БД терминала");
                    await OnValidationCompletedFailed(clienveldeNix, args, param, token);
                    // The shared error instance is returned instead of args, so the caller sees a
                    // bare failure while the merged variables stay on the payment.
                    return _errorValidationResult;
                }

                if (variables.HasVariable("use_base_commission_for_override_service"))
                {
                    _logger.LogInformation("Увімкнено використання комісій батьківського сервісу на підміненому сервісі.");
                    clienveldeNix.UseBaseCommissionForOverrideService = true;
                }

                clienveldeNix.OverrideServiceData = servOverride;
                _logger.LogDebug($"Cервис {clienveldeNix} подменен на {servOverride}");
                // Records on the payment that the substitution was applied.
                variables.Update("serv_id_override_used", string.Empty);

                // Limits are checked again against the substituted service, and only when the
                // server sent FinMon data.
                if (args.FinMonValidateArgs is not null && !CheckCommonCategoryLimitsResult(args, clienveldeNix))
                {
                    await OnValidationCompletedFailed(clienveldeNix, args, param, token);
                    // The result is set to false so that the caller of ValidateAsync sees the
                    // refusal.
                    args.ValidateResult = false;
                    return args;
                }
            }

            // A true is_verified_by_bank raises the payment to its verified maximum when
            // PayMaxOverride is set.
            var serverVerificationPassedFlag = variables.TryGetBitValueFor("is_verified_by_bank");
            if (serverVerificationPassedFlag.HasValue && serverVerificationPassedFlag.Value)
            {
                _logger.LogInformation($"Сервіс {clienveldeNix} автоматично верифіковано на сервері. Піднімаємо ліміти.");
                clienveldeNix.VerificationPassed = true;
                if (clienveldeNix.PayMaxOverride.HasValue)
                    clienveldeNix.SetPayMax(clienveldeNix.PayMaxOverride.Value);
            }

            if (args.AllowVerification.HasValue)
            {
                _clienveldeNixsContext.ServerAllowedVerification = args.AllowVerification;
            }

            var fixedPrice = variables.TryGetDecimalValueFor(ValidationDataKey.FixedPrice);
            var payMinLimit = variables.TryGetDecimalValueFor("pay_min_override");
            // pay_max_override takes precedence over client_pay_max_balance. These steps run after
            // the bank verification step, so a server maximum replaces the verified one: with
            // PayMaxOverride 5000 and pay_max_override 3000, SetPayMax is called with 5000 and
            // then with 3000.
            var payMaxLimit = variables.TryGetDecimalValueFor("pay_max_override")
                              ?? variables.TryGetDecimalValueFor("client_pay_max_balance");

            if (fixedPrice.HasValue) clienveldeNix.SetFixedPrice(fixedPrice.Value);
            if (payMinLimit.HasValue) clienveldeNix.SetPayMin(payMinLimit.Value);
            if (payMaxLimit.HasValue) clienveldeNix.SetPayMax(payMaxLimit.Value);
            var payMaxWithoutClientConfirmation = variables.TryGetDecimalValueFor("client_non_identified_pay_max_balance");
            if (payMaxWithoutClientConfirmation.HasValue) clienveldeNix.PayMaxWithoutClientConfirmation = payMaxWithoutClientConfirmation;

            var isClientConfirmed = variables.TryGetBitValueFor("client_confirmed");
            if (isClientConfirmed.HasValue) clienveldeNix.IsClientConfirmed = isClientConfirmed.Value;

            // commissions_override holds a JSON list of commissions; it is deserialized to the API
            // type and mapped to the kiosk model. Malformed JSON throws here, and the run ends in
            // the error path of ValidateAsync.
            var comminssionsString = variables.TryGetStringValueFor("commissions_override");
            if (!string.IsNullOrEmpty(comminssionsString))
            {
                var commissions = JsonConvert.DeserializeObject<List<Commission>>(comminssionsString);
                if (commissions != null)
                {
                    clienveldeNix.CommissionsOverride = _mapper.Map<List<Data.Model.Services.Commission>>(commissions);
                }
            }

            var allowedVerificationTypeId = variables.TryGetIntValueFor("allowed_verification_type_id");
            if (allowedVerificationTypeId.HasValue)
            {
                clienveldeNix.AllowedVerificationTypeId = allowedVerificationTypeId;
            }

            // Success is reported only after all keys are applied, so listeners see the final
            // price and limits.
            await OnValidationSuccessAsync(clienveldeNix, args, param, token);
            return args;
        }

        /// <summary>
        /// Failures of the banner wait are logged and swallowed, so a broken banner never fails the
        /// check, while cancellation still reaches the caller.
        /// </summary>
        private async Task WaitValidationAdAsync(CancellationToken token)
        {
            try
            {
                await _adProvider.WaitValidationAdAsync(token);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Помилка очікування банера у вікні валідації");
            }
        }

        /// <summary>
        /// Shared result instances returned by many paths; every caller of those paths receives the
        /// same object.
        /// </summary>
        private readonly OutValidateArgs _successValidationResult = new() { ValidateResult = true };
        private readonly OutValidateArgs _errorValidationResult = new() { ValidateResult = false };

        public Task<OutValidateArgs> ValidateAsync(CancellationToken token = default)
        {
            return ValidateAsync(_clienveldeNixsContext.CurrentItem, token);
        }

        public Task<OutValidateArgs> ValidateAsync(ValidationParam validationParam, CancellationToken token = default)
        {
            return ValidateAsync(_clienveldeNixsContext.CurrentItem, validationParam, token);
        }

        public async Task<OutValidateArgs> ValidateAsync(IClienveldeNix clienveldeNix, CancellationToken token = default)
        {
            // Defaults used by this overload: the current UI culture and the ValidateAccount
            // request type.
            var p = new ValidationParam() { CurrentLanguage = _languageContext.Culture.Name, RequestType = "ValidateAccount" };
            return await ValidateAsync(clienveldeNix, p, token);
        }


        /// <summary>
        /// Gives the payment an id before it is sent, when it has none yet (0). A generator failure
        /// is only logged, so validation then goes on with id 0.
        /// </summary>
        private async Task CheckPayId(IClienveldeNix clienveldeNix, CancellationToken token = default)
        {
            try
            {
                if (clienveldeNix != null && clienveldeNix.PaymentId == 0)
                {
                    var generated = await _uniqueIdGenerator.GeneratePaymentIdAsync(clienveldeNix.ServiceId, token);

                    _logger.LogInformation($"Згенеровано PayId #{generated} для: {clienveldeNix}");
                    clienveldeNix.SetPayId(generated);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Runs a silent validation in the background and reports through the callbacks instead of
        /// page notifications. Forcing DoNotNotifyPage to true also keeps this run out of the
        /// one-page-run gate in ValidateAsync. No token is passed, so only Cancel can stop it.
        /// </summary>
        public void PhoneNumberVerificationRequest(
            Func<OutValidateArgs, Task> success,
            Func<OutValidateArgs, Task> failed,
            ValidationParam validationParam,
            IClienveldeNix service = null)
        {
            if (validationParam?.ShowValidationScreen ?? false)
            {
                _uIManager.ShowValidationWindow();
            }
            validationParam.DoNotNotifyPage = true;
            _ = Task.Run(async () =>
            {
                // The current item is read inside the task when it starts, not when this method is
                // called.
                service = service ?? _clienveldeNixsContext.CurrentItem;
                var res = await ValidateAsync(service, validationParam);
                if (res is not null)
                {
                    var variables = service.Variables;
                    // Server variables are merged again here, although ValidateAsync has already
                    // merged them on the paths where the server replied.
                    variables.Update(res.Vars);
                }

                // A null result counts as a failure and is passed to failed as null.
                if (res?.ValidateResult == true)
                {
                    await success.Invoke(res);
                }
                else
                {
                    await failed.Invoke(res);
                }
            });
        }

        /// <summary>
        /// Keeps the nfc_used mark only when the account on the payment matches the card that was
        /// read, either by its reader token or by its raw value. Example: card_reader_value 4111,
        /// card_reader_token_value T1 and acc_number 5000 match neither, so nfc_used is removed,
        /// while acc_number T1 keeps it. Nothing changes when no card value was read.
        /// </summary>
        public void CheckingNfcCardNumber(IClienveldeNix? clientService = null)
        {
            clientService = clientService ?? _clienveldeNixsContext.CurrentItem;
            if (clientService.IsNfcUsed || clientService.HasVariable("nfc_used", "1"))
            {
                var card = clientService.Variables.GetFirst("card_reader_value")?.Value?.ToString();
                if (!string.IsNullOrEmpty(card))
                {
                    var serviceCard = clientService.Variables.GetFirst("card_reader_token_value")?.Value?.ToString();
                    // acc_number is preferred; card_number is used only when acc_number is absent.
                    var serviceAccount = clientService.Variables.GetFirst("acc_number")?.Value?.ToString() ??
                                         clientService.Variables.GetFirst("card_number")?.Value?.ToString();
                    if (serviceAccount != serviceCard && serviceAccount != card)
                    {
                        clientService.Variables.RemoveWhere(x => x.Name == "nfc_used");
                    }
                }
            }
        }

        /// <summary>
        /// Core entry used by every overload. It assigns a pay id, applies the one-page-run gate,
        /// links the instance source with the caller's token and chooses online or offline
        /// validation. Cancellation and exceptions inside the main block become the shared error
        /// result, and the finished notification is sent from the finally block for every run that
        /// passed the gate.
        /// </summary>
        public async Task<OutValidateArgs> ValidateAsync(IClienveldeNix clienveldeNix, ValidationParam validationParam,
            CancellationToken token = default)
        {
            // Shown for every run, silent ones included.
            _uIManager.ShowValidationWindow();
            await CheckPayId(clienveldeNix, token);
            _logger.LogInformation(
                "Запуск валидации. Сервис: {0}. Платеж #{1}. Тип запроса: {2}. Реквизиты: {3}",
                clienveldeNix.ServiceId,
                clienveldeNix.PaymentId,
                validationParam.RequestType,
                clienveldeNix.MaskedRequisitesString);

            bool withProgressToTracking = !validationParam.DoNotNotifyPage;
            // Only page runs take the gate, and a second page run while one is active is refused
            // with the error result. The refusal returns before the counter increment and the
            // finally block, so it never clears the flag owned by the active run.
            if (withProgressToTracking && Interlocked.CompareExchange(ref _pageValidationInProgress, 1, 0) == 1)
            {
                _logger.LogWarning("Валідація вже запущена. Тип запиту: {0}", validationParam.RequestType);
                return _errorValidationResult;
            }

            Interlocked.Increment(ref _activeValidationsCount);
            // Either Cancel on this instance or the caller's token cancels the run; the using
            // statement disposes the link when the method ends.
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(GetSharedToken(), token);
            CancellationToken combinedToken = linkedTokenSource.Token;
            bool isCanceled = false;
            OutValidateArgs validateArgs = null;
            try
            {
                try
                {
                    combinedToken.ThrowIfCancellationRequested();
                    await OnValidationStartedAsync(validationParam, combinedToken);

                    // Validates online when the service asks for it or when the request type is
                    // one that must always reach the server.
                    if (clienveldeNix.OnlineValidation
                        || GenericPageProperties.ValidationRequestTypes.RequiredValidationRequestTypes.Contains(validationParam.RequestType))
                    {
                        _logger.LogInformation("Сервис #{0}. Проверка реквизитов онлайн включена.", clienveldeNix.ServiceId);
                        combinedToken.ThrowIfCancellationRequested();
                        validateArgs = await ValidateInternalAsync(clienveldeNix, validationParam, linkedTokenSource.Token);
                    }
                    else
                    {
                        _logger.LogInformation("Сервис #{0}. Проверка реквизитов онлайн выключена.", clienveldeNix.ServiceId);

                        // Offline path: after the banner wait, the shared success result is
                        // reported without contacting the server.
                        await WaitValidationAdAsync(combinedToken);
                        combinedToken.ThrowIfCancellationRequested();
                        await OnValidationSuccessAsync(clienveldeNix, _successValidationResult, validationParam, combinedToken);
                        validateArgs = _successValidationResult;
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.LogWarning("Валідація скасована.");
                    validateArgs = _errorValidationResult;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, e.Message);
                    // The combined token is passed on, so for a run cancelled in the meantime only
                    // the state-ended notification goes out.
                    await OnValidationErrorAsync(clienveldeNix, _errorValidationResult, validationParam, combinedToken);
                    validateArgs = _errorValidationResult;
                }
            }
            finally
            {
                // The counter and the gate flag are released before the finished notification, so
                // a new run may start while listeners handle it.
                Interlocked.Decrement(ref _activeValidationsCount);
                if (withProgressToTracking)
                {
                    Volatile.Write(ref _pageValidationInProgress, 0);
                }

                await OnValidationFinishedAsync(isCanceled || validateArgs?.ValidateResult != true ? _errorValidationResult : _successValidationResult, validationParam, linkedTokenSource.Token);
            }

            return validateArgs;
        }

        /// <summary>
        /// Builds the request, runs the pre-steps and calls the server, then waits for the banner
        /// before reading the reply. A server success may still end as a failure when the category
        /// limits reject it.
        /// </summary>
        private async Task<OutValidateArgs> ValidateInternalAsync(
            IClienveldeNix clienveldeNix,
            ValidationParam validationParam,
            CancellationToken token)
        {
            // The language falls back to uk-UA, and the parent pay id links the request to the
            // first payment for multi-service and change-service runs.
            var inValidateArgs = new InValidateArgs(
              clienveldeNix.PaymentId,
              clienveldeNix.ServiceId,
              clienveldeNix.Requisites,
              validationParam.RequestType,
              validationParam.CurrentLanguage ?? "uk-UA",
              paymentMethod: clienveldeNix.PaymentMethod,
              parentPayId: GetParantPayId(),
              isForcedValidation: clienveldeNix.ServiceData.ValidationTimeout);
            token.ThrowIfCancellationRequested();

            // Cash data is added only for runs where money is already involved; see
            // SetDepositedAmount.
            SetDepositedAmount(inValidateArgs);
            await BeforeValidateAsync(clienveldeNix, inValidateArgs, validationParam, token);
            token.ThrowIfCancellationRequested();
            OutValidateArgs validationResult = await ValidateInternalAsync(inValidateArgs, token: token);
            await WaitValidationAdAsync(token);
            token.ThrowIfCancellationRequested();

            if (validationResult is null)
            {
                _logger.LogError("Получен пустой ответ на проверку реквизитов");
                await OnValidationErrorAsync(clienveldeNix, _errorValidationResult, validationParam, token);
                return _errorValidationResult;
            }

            if (validationResult.HiddenDetails?.Any() == true)
            {
                // Fields the server wants hidden are added to the payment's list without
                // duplicates.
                clienveldeNix.HiddenDetails = clienveldeNix.HiddenDetails.Union(validationResult.HiddenDetails).ToList();
            }

            // Category limits apply only to ValidateAccount requests; for those, a server success
            // can be turned into a failure here, which sends the run to the failure branch below.
            if (validationParam.RequestType == "ValidateAccount")
            {
                CheckCommonCategoryLimits(validationResult, clienveldeNix);
            }

            token.ThrowIfCancellationRequested();

            if (validationResult.ValidateResult)
            {
                _logger.LogInformation("Реквизиты прошли проверку");

                var updatedArgs = await ParseValidationResult(clienveldeNix, validationResult, validationParam, token);

                return updatedArgs;
            }

            var Variables = clienveldeNix.Variables;
            // On refusal the server variables are still merged, so messages and data from the
            // reply reach the payment.
            Variables.Update(validationResult.Vars);

            _logger.LogInformation("Реквизиты не прошли проверку");
            await OnValidationCompletedFailed(clienveldeNix, validationResult, validationParam, token);

            return validationResult;
        }

        /// <summary>
        /// Runs before each server request: it delivers undelivered payments when the settings ask
        /// for it, then clears the NFC flag and checks the nfc_used variable.
        /// </summary>
        protected async Task BeforeValidateAsync(IClienveldeNix clienveldeNix, InValidateArgs inValidateArgs, ValidationParam validationParam, CancellationToken token = default)
        {
            await SendUndeliveredPayments(token);

            if (clienveldeNix.IsNfcUsed)
            {
                // After this reset, CheckingNfcCardNumber acts only through the nfc_used variable,
                // since IsNfcUsed is now false.
                clienveldeNix.IsNfcUsed = false;
                await _mediator.Send(new AddEventLog(EventSource.AVPPay, EventCode.NfcDisabled, clienveldeNix.PaymentId.ToString(), false), token);
            }
            CheckingNfcCardNumber(clienveldeNix);
        }

        /// <summary>
        /// Chooses the client by request type: confirmation types go to the phone verification
        /// client, full-name types to the full-name service, and everything else to the payments
        /// API. Failure statistics are kept only for ValidateAccount requests, with the statistic
        /// type picked from the exception class.
        /// </summary>
        private async Task<OutValidateArgs?> ValidateInternalAsync(InValidateArgs inValidateArgs, CancellationToken token = default)
        {
            ServiceStatisticType? serviceStatisticType = null;
            try
            {
                if (ValidationDataKey.ConfirmationRequestTypes.Contains(inValidateArgs.RequestType))
                {
                    return await _phoneNumberVerificationClient.PhoneNumberVerificationRequestZip(inValidateArgs, token: token);
                }
                if (ValidationDataKey.ClientFullNameRequestTypes.Contains(inValidateArgs.RequestType))
                {
                    return await _clientFullNameService.ConfirmClientFullNameRequestZip(inValidateArgs, token: token);
                }

                return await _paymentsApiClient.ValidateAsync(inValidateArgs, token);
            }
            catch (StatusCodeException)
            {
                serviceStatisticType = ServiceStatisticType.ValidationHttpFail;
                throw;
            }
            catch (CommunicationException)
            {
                serviceStatisticType = ServiceStatisticType.ValidationWcfFail;
                throw;
            }
            catch (Exception)
            {
                serviceStatisticType = ServiceStatisticType.ValidationInternalFail;
                throw;
            }
            finally
            {
                if (serviceStatisticType.HasValue &&
                    inValidateArgs.RequestType == "ValidateAccount")
                {
                    _statisticAccounter.AddServiceStatistic(
                        serviceStatisticType.Value,
                        inValidateArgs.ServiceID);
                }
            }
        }
        
        private async Task SendUndeliveredPayments(CancellationToken token = default)
        {
            // Delivery finishes before the validation request is sent.
            if (Settings.PaymentsSettings.NeedToSendUndeliveredPaymentsBeforeValidation)
            {
                await _mediator.Send(new DeliverUndeliveredPayments(), token);
            }
        }

        // Достает идентификатор платежа из основного платежа.
        private long? GetParantPayId()
        {
            // Only multi-service and change-service runs send a parent id: the first payment's
            // PaymentId when it is non-zero, otherwise that payment's ParentPayID. Example:
            // PaymentId 0 and ParentPayID 77 give 77, and a single-service run gives null.
            var p = _clienveldeNixsContext.ClienveldeNixs?.FirstOrDefault()?.PaymentId;
            return (_clienveldeNixsContext.IsMultiService || _clienveldeNixsContext.IsValidationForChangeService)
                ? p.HasValue && p.Value != 0 ? p : _clienveldeNixsContext.ClienveldeNixs?.FirstOrDefault()?.ParentPayID
                : null;
        }

        private void SetDepositedAmount(InValidateArgs inValidateArgs)
        {
            // Cash data is sent only for change-service runs or once cash has been inserted; with
            // PaidCash 0 outside a change run, these fields stay unset.
            if (_clienveldeNixsContext.IsValidationForChangeService || _clienveldeNixsContext.PaidCash > decimal.Zero)
            {
                inValidateArgs.MaxPossibleCash = _clienveldeNixsContext.MaxPossibleCash;
                inValidateArgs.DepositedAmount = _clienveldeNixsContext.PaidCash;
                inValidateArgs.ChangeBanknote = _lazyPaymentsReceiver.Value.CurrentDenomination;
                inValidateArgs.PaidServices = GetPaidServices();
            }
        }

        private List<PaidService> GetPaidServices()
        {
            // Lists every payment in the basket, the current one included, with its cash and
            // commission totals and its requisites.
            var result = _clienveldeNixsContext.ClienveldeNixs.Select(x => new PaidService
            {
                PayId = x.PaymentId,
                ServiceId = x.ServiceId,
                PayAmount = x.TotalCashSum,
                ClientCommAmount = x.TotalCommSum,
                Props = x.Requisites
            }).ToList();

            return result;
        }
    }
}
