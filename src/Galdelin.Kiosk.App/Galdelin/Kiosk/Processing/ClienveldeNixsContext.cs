/*
 * Holds the kiosk session's list of client payments and a current index into that bound list. The
 * list always keeps at least one entry, because construction, clearing and removing the last
 * invalid payment each add a default placeholder. New payments go through AddInternal, which
 * stamps the session payment method on them, drops the placeholder, makes the new entry current
 * and copies phone-confirmation and full-name variables across payments. Totals, limits and
 * available methods are computed live from the list, capped by verification data and by
 * per-category limits kept in CategoryLimits. The change flow validates a payment made from an
 * inserted banknote on a background task, then stacks or returns that bill. ClearAsync resets all
 * shared state under a semaphore that skips overlapping calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Common;
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Utilities.Common.DI.Resolvers;
using Interfaces;
using Interfaces.CashValidator.Enums;
using Interfaces.ClientService;
using Interfaces.Languages;
using Interfaces.UI;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Verification;
using Utilities.ExtensionHelpers;
using VerificationInfo = Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification.VerificationInfo;

namespace Galdelin.Kiosk.Processing;

public class ClienveldeNixsContext : IClienveldeNixsContext, INotifyPropertyChanged
{
    private readonly IServiceProvider _serviceProvider;
    private readonly ILogger<ClienveldeNixsContext> _logger;
    private readonly IClienveldeNixFactory _clienveldeNixFactory;
    private readonly IMediator _mediator;
    private readonly IRefundContext _refundContext;
    private readonly IUniqueIdGenerator _uniqueIdGenerator;
    private readonly IServiceDictionary _serviceDictionary;
    private readonly IKioskPropertyProvider _kioskPropertyProvider;
    private readonly Lazy<IPaymentsReceiver> _lazyPaymentsReceiver;
    private readonly Lazy<IUIManager> _lazyUIManager;
    private readonly Lazy<IRequisitesValidator> _lazyRequisitesValidator;
    private readonly Lazy<ILanguageContext> _lazyLanguageContext;
    /// <summary>
    /// Validator states in which AddChangeServiceInternal only logs and does not send StackBill for
    /// the inserted change banknote.
    /// </summary>
    private readonly HashSet<ValidatorState> _notAllowStackBillSates =
    [
        ValidatorState.BillJammed,
        ValidatorState.StackError,
        ValidatorState.BillStacking,
        ValidatorState.BillStacked,
        ValidatorState.BillEscrow
    ];

    /// <summary>
    /// Service group id compared in CheckServiceWithFollowingDetails; payments in this group are
    /// checked with the extended detail list and with CompareVariableName instead of plain name
    /// equality.
    /// </summary>
    public int BankGroupId => 9;
    /// <summary>
    /// Read from the kiosk property provider on every access, so a changed property takes effect on
    /// the next change payment without a restart.
    /// </summary>
    private bool OnlyOneBillForChange => _kioskPropertyProvider.GetBool(KioskPropertyKeys.OnlyOneBillForChange);

    /// <summary>
    /// Resolved on first use rather than in the constructor; the UI manager is not injected but
    /// built in the constructor as a LazyResolver over the service provider.
    /// </summary>
    protected IPaymentsReceiver PaymentsReceiver => _lazyPaymentsReceiver.Value;
    protected IUIManager UIManager => _lazyUIManager.Value;
    protected IRequisitesValidator RequisitesValidator => _lazyRequisitesValidator.Value;
    protected ILanguageContext LanguageContext => _lazyLanguageContext.Value;

    private readonly SemaphoreSlim _clearSemaphore = new(1, 1);
    /// <summary>
    /// Cleared when the terminal payment method is chosen and on every ClearAsync.
    /// </summary>
    private readonly NCPContext _ncpContext = new();

    public INCPContext NCPContext => _ncpContext;
    public IRefundContext RefundContext => _refundContext;
    public IList<Variable> GlobalVariables { get; } = [];
    public Dictionary<int, CommonCategoryLimit> CategoryLimits { get; } = [];
    /// <summary>
    /// Changed only through SeveldeNixMethod; AddInternal copies this value onto every payment
    /// added afterwards.
    /// </summary>
    public int PaymentMethod { get; private set; }

    /// <summary>
    /// Empty when any payment has no method list; otherwise the running intersection starting from
    /// the current item. Example: current [1,2,3] and another payment [2,3,4] give [2,3]. The
    /// current item is itself in the list, so it is also intersected with itself.
    /// </summary>
    public int[] AvailablePaymentMethods =>
        ClienveldeNixs.Any(o => o.AvailablePaymentMethods == null)
            ? []
            : ClienveldeNixs.Aggregate(CurrentItem.AvailablePaymentMethods, (current, clientService) => current.Intersect(clientService.AvailablePaymentMethods)).ToArray();

    public BindingList<IClienveldeNix> ClienveldeNixs { get; }

    public int CurrentIndex { get; private set; }

    /// <summary>
    /// One before the current index, except when the list has a single entry or the current index
    /// is already 0. Example: count 3 and index 2 give 1; index 0 stays 0.
    /// </summary>
    public int PreviousItemIndex => ClienveldeNixs.Count > 1 && CurrentIndex != 0 ? CurrentIndex - 1 : CurrentIndex;

    /// <summary>
    /// ElementAtOrDefault yields null when the index is out of range, for example -1 after Remove
    /// empties the list.
    /// </summary>
    public IClienveldeNix CurrentItem => ClienveldeNixs.ElementAtOrDefault(CurrentIndex);

    public int CurrentServiceId => CurrentItem?.ServiceId ?? 0;

    public IClienveldeNix LastItem => ClienveldeNixs.LastOrDefault();

    public IClienveldeNix PreviousItem => ClienveldeNixs.ElementAtOrDefault(PreviousItemIndex);

    public decimal TotalCashSum => ClienveldeNixs.Sum(x => x.TotalCashSum);

    public decimal TotalCommSum => ClienveldeNixs.Sum(x => x.TotalCommSum);

    public decimal TotalPaySum => ClienveldeNixs.Sum(x => x.TotalPaySum);

    public decimal MaxPossibleCash => ClienveldeNixs.Sum(x => x.MaxPossibleCash);

    public decimal MinRequiredCash => ClienveldeNixs.Sum(x => x.MinRequiredCash);

    public decimal GroupedTotalPayMax
    {
        // Unverified sessions use the plain sum of MaxPossibleCash. Verified ones sum each
        // category limit group, cap the whole by VerificationInfo.TotalPayMax and may add the
        // change payment. Example: group A with PayMax 3000 and a null PayMax gives 7999, capped
        // by PayMaxOverride 5000 to 5000; group B 2000 with override 10000 stays 2000; sum 7000;
        // change PayMax 500 makes 7500; TotalPayMax 7000 returns 7000.
        get
        {
            if (!IsVerified)
                return MaxPossibleCash;

            // Relies on VerificationInfo having been set whenever some payment reports IsVerified.
            var limitGroups = VerificationInfo!.CategoriesLimits;

            //Сума мінімуму категорії (комунальні тощо)
            var sum = limitGroups.Sum(x =>
            {
                var groupSum = x.PaymentsLimitGroup.Sum(s => s.ServiceData.PayMax ?? 4999);
                return Math.Min(x.PayMaxOverride, groupSum);
            });

            // The change payment's PayMax is added only when the groups account for every payment
            // except one, which is taken to be the change payment and is read as the last item.
            if (ContainsChangeService && limitGroups.Count == ClienveldeNixs.Count - 1)
                sum += LastItem!.PayMax;//PayMax сведеної решти

            return Math.Min(sum, VerificationInfo.TotalPayMax);
        }
    }


    public decimal GroupedPayMin => ClienveldeNixs.Sum(x => x.PayMin);

    public decimal GroupedPayMax => ClienveldeNixs.Sum(x => x.PayMax);

    public decimal GroupedTotalPayMaxWithoutComission => ClienveldeNixs.Sum(o => o.VerificationMaxPossibleCashWithoutComission);

    /// <summary>
    /// Room left under the verified or unverified maximum; e.g. 7000 maximum minus 2500 already
    /// paid gives 4500. It goes negative when payments exceed the maximum.
    /// </summary>
    public decimal GroupedPossiblePayMax => GroupedTotalPayMax - ClienveldeNixs.Sum(x => x.TotalPaySum);

    /// <summary>
    /// True only while the list holds the single placeholder that has service id 0.
    /// </summary>
    public bool IsDefaultState => ClienveldeNixs.Count == 1 && CurrentItem.ServiceId == 0;

    public bool IsValidationForChangeService { get; private set; }

    public bool IsPaymentPaused { get; private set; }

    public bool IsMultiService { get; set; }

    /// <summary>
    /// VerificationPassed null counts as not passed; one passed payment is enough for the session.
    /// </summary>
    public bool VerificationPassed => ClienveldeNixs.ToArray().Any(s => s.VerificationPassed.GetValueOrDefault());

    private bool AllowVerification => ClienveldeNixs.ToArray().Any(x => x.HasVariable("allowverification", "1"));

    /// <summary>
    /// A server answer, when present, overrides everything else. Otherwise verification is offered
    /// only if nothing has passed yet and either some service allows verification while no payment
    /// method is already verified, or some payment carries allowverification = "1". Any exception
    /// while reading the payments yields false.
    /// </summary>
    public bool CanBeVerified
    {
        get
        {
            try
            {
                if (ServerAllowedVerification != null)
                    return ServerAllowedVerification.Value;

                return !VerificationPassed
                       && (ClienveldeNixs.ToArray().Any(s => s.ServiceData.VerificationAllowed)
                           && ClienveldeNixs.ToArray().All(s => !s.IsPaymentMethodVerified)
                           || AllowVerification);
            }
            catch
            {
                return false;
            }
        }
    }

    public bool HasVerifiedValidation { get; set; }

    public string ClientPhone
    {
        get
        {
            // The current item's fin_tel_number wins over its tel_number; when both are empty, the
            // first payment holding either variable supplies fin_tel_number first and tel_number
            // second.
            var phone = CurrentItem.GetValueFor<string>("fin_tel_number") ?? CurrentItem.GetValueFor<string>("tel_number");

            return string.IsNullOrEmpty(phone) ? ClienveldeNixs.FirstOrDefault(x => x.HasNotNullVariable("fin_tel_number") || x.HasNotNullVariable("tel_number"))?.GetValueFor<string>("fin_tel_number") ?? ClienveldeNixs.FirstOrDefault(x => x.HasNotNullVariable("fin_tel_number") || x.HasNotNullVariable("tel_number"))?.GetValueFor<string>("tel_number") : phone;
        }
    }

    /// <summary>
    /// Prefers the first payment that has no parent pay id; otherwise the first payment, so the
    /// list must not be empty, which the placeholder normally ensures.
    /// </summary>
    public long MainPayId => ClienveldeNixs.FirstOrDefault(p => !p.ParentPayID.HasValue)?.PaymentId ?? ClienveldeNixs.First().PaymentId;

    public decimal PaidCash => ClienveldeNixs.Sum(o => o.TotalCashSum);

    /// <summary>
    /// Falls back to 0 when the current item has no client_cns_id.
    /// </summary>
    public long? ClientCnsId => CurrentItem.GetValueFor("client_cns_id", 0L);

    /// <summary>
    /// Volatile so a write from the background change task is seen by other threads.
    /// </summary>
    private volatile bool _isClientConfirmed = false;
    public bool IsClientConfirmed
    {
        get => _isClientConfirmed;
        // Pushes the flag to every payment already in the list only when the value actually
        // changes; payments added later are not touched by this setter.
        set
        {
            if (_isClientConfirmed == value)
                return;

            _isClientConfirmed = value;

            ClienveldeNixs.Foreach(x =>
            {
                x.IsClientConfirmed = value;
            });
        }
    }

    /// <summary>
    /// Per payment, the larger of the commission already taken and the commission computed from the
    /// pay sum. Example: TotalCommSum 10 and CommissionByPaySum 15 count as 15.
    /// </summary>
    public decimal GroupedTotalCommSum => ClienveldeNixs.Sum(x => Math.Max(x.TotalCommSum, x.CommissionByPaySum));

    public decimal GroupedTotalPaySum => ClienveldeNixs.Sum(x => x.TotalPaySum);

    /// <summary>
    /// Per payment, the larger of the paid sum and the entered amount, plus Commission. Example:
    /// paid 100, entered 150, commission 5 gives 155.
    /// </summary>
    public decimal GroupedTotalPaySumWithCommission => ClienveldeNixs.Sum(x => Math.Max(x.TotalPaySum, x.UserMoneyInput ?? 0) + x.Commission);

    public decimal GroupedTotalPaySumWithoutCommission => ClienveldeNixs.Sum(x => Math.Max(x.TotalPaySum, x.UserMoneyInput ?? 0));

    /// <summary>
    /// Uses equality with PaymentSource.Change, not HasFlag, so combined source flags do not match.
    /// </summary>
    public bool ContainsChangeService => ClienveldeNixs.Any(x => x.PaymentSource == PaymentSource.Change);

    /// <summary>
    /// True when every payment except deliveries has a UserMoneyInput value; deliveries never block
    /// it.
    /// </summary>
    public bool AllMoneyReceived => !ClienveldeNixs.Any(o => !o.UserMoneyInput.HasValue && !o.IsDelivery);

    //Получено от сервиса авторизации: null - не запрашивали, true - разрешили, false - интервал
    public bool? ServerAllowedVerification { get; set; }

    #region Public Methods

    /// <summary>
    /// The factory receives the current item as context. A factory error or a null payment logs a
    /// warning and returns false without touching the list; success goes through AddInternal,
    /// logging the statistic source or "Unknown" and the cart flag.
    /// </summary>
    public async Task<bool> AddAsync(int serviceId, CancellationToken token, ServiceStatisticType? source = null, bool isCart = false)
    {
        var result = await _clienveldeNixFactory.CreateAsync(serviceId, token, CurrentItem);

        if (result.IsError)
        {
            _logger.LogWarning(result.Error);
            return false;
        }

        if (result.Ok == null)
        {
            _logger.LogWarning("Не вдалося завантажити сервіс.");
            return false;
        }

        AddInternal(result.Ok, source?.ToString() ?? "Unknown", isCart);

        return true;
    }

    /// <summary>
    /// Reuses the same payment object: it gets a fresh id from the generator, its paid, commission
    /// and cash totals are zeroed and its cleanup variables are removed before it is added again as
    /// the current item.
    /// </summary>
    public async Task<bool> PayAgain(IClienveldeNix clienveldeNix, CancellationToken token = default)
    {
        var newPayId = await _uniqueIdGenerator.GeneratePaymentIdAsync(clienveldeNix.ServiceId, token);

        clienveldeNix.SetPayId(newPayId);
        clienveldeNix.SetTotalPaySum(0);
        clienveldeNix.SetTotalCommSum(0);
        clienveldeNix.SetTotalCashSum(0);

        clienveldeNix.Remove(ValidationDataKey.CleanupVariables); //clear ticket data
        AddInternal(clienveldeNix, "PayAgain");

        return true;
    }

    /// <summary>
    /// Does not add a payment: the service found by card BIN replaces the service of the current
    /// item, and the session method is applied only when the item has none (0).
    /// </summary>
    public async Task<bool> AddByCardBinAsync(string bin, CancellationToken token)
    {
        var result = await _clienveldeNixFactory.CreateByCardBinAsync(bin, token);
        if (result.IsError)
        {
            _logger.LogWarning(result.Error);
            return false;
        }

        CurrentItem.SetService(result.Ok!);

        if (CurrentItem.PaymentMethod == 0)
            CurrentItem.SeveldeNixMethod(PaymentMethod);

        return true;
    }

    /// <summary>
    /// Unlike AddAsync, only the error flag is checked; a successful result is taken to carry a
    /// payment.
    /// </summary>
    public async Task<bool> AddByIdentityAsync(string identity, CancellationToken token)
    {
        var result = await _clienveldeNixFactory.CreateByIdentityAsync(identity, token);
        if (result.IsError)
        {
            _logger.LogWarning(result.Error);
            return false;
        }

        AddInternal(result.Ok!, "Identity");

        return true;
    }

    /// <summary>
    /// Central add path used by every public add method. Example: [placeholder] plus A gives [A]
    /// with index 0; [A] plus B gives [A, B] with index 1.
    /// </summary>
    private void AddInternal(IClienveldeNix clienveldeNix, string source, bool? isCart = null)
    {
        _logger.LogInformation(
            $"Добавляем сервис. PaymentId: {clienveldeNix.PaymentId}. ServiceId: {clienveldeNix.ServiceId}. Source: {source}{(isCart.HasValue ? ". Context: " + (isCart.Value ? "Cart" : "Main") : string.Empty)}"
        );

        //Всем помещаемым сервисам выставляем текущий метод платежа
        clienveldeNix.SeveldeNixMethod(PaymentMethod);

        // A null current item or the placeholder (service id 0) is discarded so it never sits next
        // to real payments.
        if (CurrentItem == null)
            ClienveldeNixs.Clear();
        else if (CurrentItem.ServiceId == 0)
            ClienveldeNixs.Remove(CurrentItem);

        ClienveldeNixs.Add(clienveldeNix);
        // The new payment always becomes current, and both notifications fire so bound UI follows
        // the index and the item.
        CurrentIndex = ClienveldeNixs.Count - 1;

        OnPropertyChanged(nameof(CurrentIndex));
        OnPropertyChanged(nameof(CurrentItem));

        // Runs after the add so the new payment can receive confirmation and full-name variables
        // from payments already confirmed.
        FillClientConfirmation();
        FillClientFullname();
    }

    public void Add(IClienveldeNix clienveldeNix)
    {
        AddInternal(clienveldeNix, "Direct");
    }

    /// <summary>
    /// Handles a banknote paid as change into an extra payment. The duplicate-requisites check runs
    /// synchronously and returns the bill on a match. The rest runs in a task that is not awaited,
    /// so the method returns right after showing the validation window and the bill is returned or
    /// stacked later from inside that task.
    /// </summary>
    public async Task AddChangeServiceAsync(IClienveldeNix? clienveldeNix, bool needOnlineValidation = true)
    {
        // Copies phone-confirmation variables from the first confirmed payment into the change
        // payment before it is checked.
        FillClientConfirmation(clienveldeNix);

        //Проверка полей на повтор при вводе решты//
        if (needOnlineValidation && CheckServiceWithFollowingDetails(clienveldeNix))
        {
            PaymentsReceiver.Validator.ReturnBill();
            return;
        }

        UIManager.ShowValidationWindow();

        _ = Task.Run(async () =>
        {
            // Captured before AddChangeServiceInternal sets IsMultiService, so the
            // multiple-services page is loaded only when this change payment is the one that
            // switches the session into multi-service mode.
            var loadMultiplyServicesPage = !IsMultiService;

            if (needOnlineValidation)
            {
                if (IsMultiService)
                    GlobalVariables.SetValue("IsMultiService", true);

                // True only while the requisites validator runs, letting code reached during
                // validation tell it belongs to the change flow.
                IsValidationForChangeService = true;
                var validateResult = await RequisitesValidator.ValidateAsync(clienveldeNix);
                IsValidationForChangeService = false;

                // A null result counts as a failure; the client gets info message 2508 and the
                // bill back.
                if (validateResult?.ValidateResult != true)
                {
                    UIManager.ShowInfoMessageBox(2508);

                    PaymentsReceiver.Validator.ReturnBill();
                    return;
                }

                //Если решта выходит за пределы доступных сумм - деньги возвращаются клиенту.//
                var delta = PaymentsReceiver.CurrentDenomination.GetValueOrDefault() - MaxPossibleCash;
                if (delta > clienveldeNix.RealPayMax || delta < clienveldeNix.PayMin)
                {
                    UIManager.ShowInfoMessageBox(2625);
                    PaymentsReceiver.Validator.ReturnBill();
                    return;
                }

                if (OnlyOneBillForChange)
                {
                    //Устанавливаем в реквизиты и продолжим ожидание до окончания заполнения реквизитов
                    clienveldeNix.Update("OnlyOneBillForChange", "1");
                    // Keeps the payments receiver in its waiting state instead of closing payments
                    // while the client fills requisites.
                    PaymentsReceiver.InWaitClosePayments = true;
                }

                //Если необходимо верифицировать клиента при проведении данной операции
                if (await CheckIfYouNeedToVerifyClientForChangeService(clienveldeNix!, async () =>
                {
                    clienveldeNix!.UseMaxNonIdentifiedSum = false; //(we have confirmed client)
                    await AddChangeServiceInternal(clienveldeNix, loadMultiplyServicesPage, true);
                }))
                {
                    return;
                }
            }

            // Reached after all checks pass, or straight away when online validation is not
            // required.
            await AddChangeServiceInternal(clienveldeNix, loadMultiplyServicesPage);
        }).ContinueWith(t =>
        {
            _logger.LogError(t.Exception, "Помилка при додаванні сервісу решти");
            IsValidationForChangeService = false;

            if (clienveldeNix == null || !ClienveldeNixs.Contains(clienveldeNix))
            {
                PaymentsReceiver.Validator.ReturnBill();
                UIManager.ShowInfoMessageBox(2508);
            }
        }, TaskContinuationOptions.OnlyOnFaulted);

    }

    /// <summary>
    /// Returns the banknote when no payment was given. Otherwise the payment is marked as a change
    /// payment, capped by verification, added as current and the bill is stacked when the validator
    /// state allows it. The page is loaded only on the path that needs no client confirmation.
    /// </summary>
    private async Task AddChangeServiceInternal(IClienveldeNix? clienveldeNix,
        bool loadMultiplyServicesPage,
        bool needConfirmClient = false)
    {
        IsMultiService = true;
        if (clienveldeNix != null)
        {
            //Ставим источник создания услуги
            clienveldeNix.PaymentSource = PaymentSource.Change;

            if (ClienveldeNixs.Any(cs => cs.IsVerified) && VerificationInfo != null)
            {
                // Remaining verified allowance, never below zero. Example: TotalPayMax 10000 with
                // 9200 paid gives 800, so a service PayMax of 2000 becomes 800; a null PayMax is
                // left as is.
                var limit = Math.Max(VerificationInfo.TotalPayMax - ClienveldeNixs.Sum(x => x.TotalPaySum), decimal.Zero);
                if (clienveldeNix.ServiceData.PayMax != null)
                {
                    clienveldeNix.ServiceData.PayMax = Math.Min(limit, clienveldeNix.ServiceData.PayMax.Value);
                    _logger.LogInformation("Встановлюємо PayMax = {0:N2} (на основі Verification.TotalPayMax) для сервісу решти {1}.", clienveldeNix.ServiceData.PayMax, clienveldeNix);
                }
            }

            //Max для сведу решты должен быть выставлен по максимуму вне зависимости от текущего значения //
            var currentMax = CurrentItem.Variables.GetFirst("PayMax")?.Value as decimal?;

            // Applies only when that payment has no cash input yet, this is the first change
            // payment and a PayMax variable exists. Example: PayMax variable 300 and verification
            // maximum 500 fix the price at 500, and a payment marked paid with cash below the
            // user's cash is unmarked.
            if (CurrentItem.UserMoneyCash is null && loadMultiplyServicesPage && currentMax != null)
            {
                currentMax = Math.Max(currentMax.Value, CurrentItem.VerificationMaxPossibleCashWithoutComission);
                CurrentItem.SetFixedPrice(currentMax.Value);
                if (CurrentItem is { TotalCashSum: var cashSum, UserMoneyCash: var userCash }
                    && cashSum < userCash
                    && CurrentItem.IsPaid)
                {
                    CurrentItem.IsPaid = false;
                }
            }

            // From here on CurrentItem is the change payment.
            Add(clienveldeNix);

            if (!_notAllowStackBillSates.Contains(PaymentsReceiver.Validator.CurrentState))
            {
                _logger.LogInformation("Вкладаємо банкноту. CashValidator.CurrentState = {0}.", PaymentsReceiver.Validator.CurrentState);
                //Кладем банкноту в стек
                PaymentsReceiver.Validator.StackBill();
                _logger.LogInformation("Команда StackBill відправлена. CashValidator.CurrentState = {0}.", PaymentsReceiver.Validator.CurrentState);
            }
            else
            {
                _logger.LogInformation("Не вдалося вкласти банкноту через те, що купюро приймач в статусі: {0}.", PaymentsReceiver.Validator.CurrentState);
            }

            //чтобы некорректно не открывалась страница//
            if (UIManager.CurrentPageStr.EndsWith("Receive/MultipleServices/Cash"))
                UIManager.CloseDialogWindow(true);

            //если не требуется верификация клиента - открываем следующие страницы//
            if (!needConfirmClient && loadMultiplyServicesPage)
            {
                PausePayment();

                UIManager.LoadMultipleServicesCashReceivePage(true);
            }

            return;
        }

        IsMultiService = false;

        _logger.LogInformation("Сервис для решти пустий.");

        //Возвращает деньги если не смогли открыть услугу для реквизитов//
        PaymentsReceiver.Validator.ReturnBill();
    }

    /// <summary>
    /// Returns true, after warning the client with message 2652, when duplicates are not allowed
    /// and another payment of the same service group carries a detail variable with the same name
    /// and the same value text. A null payment or one without any detail variables returns false.
    /// Example: two payments of one group both holding the same account value give true.
    /// </summary>
    private bool CheckServiceWithFollowingDetails(IClienveldeNix? service)
    {
        if (service is null)
            return false;

        if (service is { ServiceData.AllowDuplicatesPayments: false })
        {
            var servGroup = service.ServiceData.ServiceGroupId;
            var extendCheck = servGroup == BankGroupId;

            var detailsForCheck = extendCheck
                                      ? service.DetailsForCheckingDuplicates.GetExtendedDetailsForCheckingDuplicatesList()
                                      : service.DetailsForCheckingDuplicates;

            // Only the payment's own variables named in its detail list take part in the
            // comparison.
            var sevUserVars = service.Variables.GetAll(x => detailsForCheck.Contains(x.Name));

            if (sevUserVars
                is null or { Count: 0 })
            {
                return false;
            }

            // Each other payment in the group contributes the variables whose names occur among
            // the new detail variables; values are compared as strings, and names by
            // CompareVariableName in the extended case.
            if (ClienveldeNixs.Where(x => x.ServiceGroupId == servGroup && x != service).Any(s => s.Variables.GetAll(x => extendCheck ? sevUserVars.HasVariableName(x.Name) : sevUserVars.HasVariable(x.Name)).Any(
                    p => sevUserVars.Any(v => (extendCheck ? v.Name.CompareVariableName(p.Name) : v.Name == p.Name) && v.Value.ToString() == p.Value.ToString()))))
            {
                _logger.LogWarning("Сервіс із введеними реквізитами наявний у списку платежів.");
                UIManager.ShowInfoMessageBox(2652, isErrorMessage: true);
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears UserMoneyInput before removing and moves the current index to the last entry; if the
    /// list becomes empty the index is -1 and CurrentItem is null. A payment not in the list
    /// returns false.
    /// </summary>
    public bool Remove(IClienveldeNix clienveldeNix)
    {
        if (ClienveldeNixs.Contains(clienveldeNix))
        {
            _logger.LogInformation($"Удаляем сервис. PaymentId: {clienveldeNix.PaymentId}. ServiceId: {clienveldeNix.ServiceId}");

            clienveldeNix.UserMoneyInput = null;

            ClienveldeNixs.Remove(clienveldeNix);

            CurrentIndex = ClienveldeNixs.Count - 1;

            OnPropertyChanged(nameof(CurrentIndex));
            OnPropertyChanged(nameof(CurrentItem));

            return true;
        }

        return false;
    }

    public void RemoveWhere(Func<IClienveldeNix, bool> predicate)
    {
        // Materialised first because removing from the BindingList while enumerating it would
        // throw.
        var removeData = ClienveldeNixs
            .Where(predicate)
            .ToList();

        foreach (var clientService in removeData)
        {
            ClienveldeNixs.Remove(clientService);
        }
    }

    /// <summary>
    /// Does nothing in the placeholder state. Payments with invalid requisites are dropped unless
    /// they were restored. When nothing is left, a placeholder is added synchronously and the
    /// server verification answer is reset, and the method returns false. Example: [A valid, B
    /// invalid] leaves [A] and returns true.
    /// </summary>
    public bool RemoveInvalidPayments()
    {
        if (IsDefaultState)
            return false;

        var removePays = ClienveldeNixs.Where(x => !x.IsRequisitesValid).Where(x => !x.PaymentSource.HasFlag(PaymentSource.Restored)).ToList();
        foreach (var pay in removePays)
        {
            _logger.LogInformation($"Сервис #{pay.ServiceId}. Реквизиты = {pay.MaskedRequisitesString}. Не помечен как успешно прошедший валидацию, удаляем его из списка выбранных на оплату");

            Remove(pay);
        }

        var result = ClienveldeNixs.Any();

        if (!result)
        {
            TaskHelper.RunSync(AddEmpty());
            ServerAllowedVerification = null;
        }

        return result;
    }

    /// <summary>
    /// A method without a mapped type counts as 0.
    /// </summary>
    public int PayMethodType => PaymentMethod.PayMethodType() ?? 0;

    /// <summary>
    /// Compares the method's type with the terminals type, whereas SeveldeNixMethod compares the
    /// method id itself; then it reapplies the stored method to every payment.
    /// </summary>
    public void EnsureCorrecveldeNixMethod()
    {
        if (PayMethodType == PaymentMethodTypesIdExtensions.GetId(PaymentMethodTypes.Terminals))
        {
            _ncpContext.Clear();
        }
        var paymentMethod = PaymentMethod;
        foreach (var clientService in ClienveldeNixs)
        {
            clientService.SeveldeNixMethod(paymentMethod);
        }
    }

    /// <summary>
    /// Every current payment is updated before the value is stored, and later additions pick it up
    /// in AddInternal.
    /// </summary>
    public void SeveldeNixMethod(int paymentMethod)
    {
        if (paymentMethod == PaymentMethodTypesIdExtensions.GetId(Galdelin.Kiosk.Data.Enums.PaymentMethod.Terminals))
        {
            _ncpContext.Clear();
        }

        foreach (var clientService in ClienveldeNixs)
        {
            clientService.SeveldeNixMethod(paymentMethod);
        }

        PaymentMethod = paymentMethod;
    }

    public async Task ClearAsync(CancellationToken token)
    {
        //Yes, ReSharper, it is awaited async
        var isSemaphoreLocked = await _clearSemaphore.WaitAsync(0, token);

        if (!isSemaphoreLocked)
        {
            _logger.LogInformation("Очистка пропущена, бо вже виконується іншим потоком");

            return;
        }

        try
        {
            _logger.LogInformation("Очистка листа всех сервисов");

            // All session state is reset before the placeholder is added, so nothing from the old
            // session survives into it.
            _ncpContext.Clear();
            ClienveldeNixs.Clear();
            GlobalVariables.Clear();
            RefundContext.Clear();
            ServerAllowedVerification = null;

            IsMultiService = false;
            CategoryLimits.Clear();

            // Added before SeveldeNixMethod so the new placeholder also gets the Unknown method.
            await AddEmpty(token);
            SeveldeNixMethod(PaymentMethodTypesIdExtensions.GetId(Galdelin.Kiosk.Data.Enums.PaymentMethod.Unknown));

            await _mediator.Publish(new ClearServicesContextRequest(), token);

            // The handler returns how many kiosk locks it closed; only a positive count is logged.
            var unlocks = await _mediator.Send(new CloseAllKioskLocks(), token);
            if (unlocks > 0)
            {
                _logger.LogInformation("Закрыто {0} ранее открытых блокировок", unlocks);
            }

            PaymentsReceiver.InWaitClosePayments = false;
            PaymentsReceiver.ClearAllImportantVarsAsync();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Помилка при очищенні списку сервісів");
        }
        finally
        {
            _clearSemaphore.Release();
        }
    }

    #endregion

    /// <summary>
    /// The list starts with a placeholder added by blocking on the asynchronous factory call, so
    /// the context is never observed empty right after construction.
    /// </summary>
    public ClienveldeNixsContext(
        IClienveldeNixFactory clienveldeNixFactory,
        IMediator mediator,
        ILogger<ClienveldeNixsContext> logger,
        IServiceProvider serviceProvider,
        IRefundContext refundContext,
        IUniqueIdGenerator uniqueIdGenerator,
        IServiceDictionary serviceDictionary,
        IKioskPropertyProvider kioskPropertyProvider,
        Lazy<ILanguageContext> lazyLanguageContext,
        Lazy<IPaymentsReceiver> lazyPaymentsReceiver,
        Lazy<IRequisitesValidator> lazyRequisitesValidator
    )
    {
        _clienveldeNixFactory = clienveldeNixFactory;
        _mediator = mediator;
        _logger = logger;
        _serviceProvider = serviceProvider;
        _refundContext = refundContext;
        _uniqueIdGenerator = uniqueIdGenerator;
        _kioskPropertyProvider = kioskPropertyProvider;
        _lazyLanguageContext = lazyLanguageContext;
        _lazyPaymentsReceiver = lazyPaymentsReceiver;
        _lazyUIManager = new LazyResolver<IUIManager>(_serviceProvider);
        _lazyRequisitesValidator = lazyRequisitesValidator;
        _serviceDictionary = serviceDictionary;
        ClienveldeNixs = [];
        TaskHelper.RunSync(AddEmpty());
    }

    /// <summary>
    /// The factory's default payment is appended and made current without property notifications;
    /// its result is taken as always present.
    /// </summary>
    private async Task AddEmpty(CancellationToken token = default)
    {
        ClienveldeNixs.Add((await _clienveldeNixFactory.CreateDefaultAsync(token)).Ok!);
        CurrentIndex = ClienveldeNixs.Count - 1;
    }

    /// <summary>
    /// Appends another placeholder without clearing the list.
    /// </summary>
    public async Task AddChewedServiceAsync(CancellationToken token = default)
    {
        await AddEmpty(token);
    }

    #region Payment Method
    /// <summary>
    /// A method survives only if its count across all payments equals the payment count. Example: A
    /// [1,2] and B [2,3] give [2]. A method listed twice by one payment also counts twice.
    /// </summary>
    public int[] GetSupportedPaymentMethods()
    {
        return
        [
            .. ClienveldeNixs
                      .SelectMany(x => x.SupportedPaymentMethods)                     
                      .GroupBy(x => x)
                      .Where(x => x.Count() == ClienveldeNixs.Count)
                      .Select(x => x.Key)
        ];
    }
    #endregion

    #region GetPages
    public string GetValidationPage()
    {
        return GetValidationPage(CurrentItem, out _);
    }

    /// <summary>
    /// Chooses the page that follows requisites entry. Known entry pages map directly; some only
    /// under a variable or the current UI page; the default case tests payment variables in a fixed
    /// order and the first match wins. An empty string means no page. isBackProcess is always false
    /// here.
    /// </summary>
    public string GetValidationPage(IClienveldeNix clienveldeNix, out bool? isBackProcess)
    {
        isBackProcess = false;

        switch (clienveldeNix.EntryPage)
        {
            case "Skarb/CredentialsEnter":
                return "Skarb/SkarbResult";
            case "Etravels/EtravelsEnter":
            case "EtravelsInternational/EtravelsEnter":
                return "Etravels/EtravelsValidationInfo";
            case "EtravelsBlock/EtravelsBlockEnter":
                return "EtravelsBlock/EtravelsBlockValidationInfo";
            case "KievEnergo/KievEnergoEnter":
                return "KievEnergo/CountersEnter";
            case "HubexTickets/Enter":
            case "HubexUni/Enter":
                return "HubexTickets/Summary";
            case "HubexPlaceTickets/Enter":
                return "HubexPlaceTickets/Summary";
            case "BNK/UserEnter":
                // This entry page maps only while the UI shows the IBAN entry page; otherwise it
                // falls through to the empty result.
                if (UIManager.CurrentPageStr == "/blazor/BNK/IbanEnterPage")
                    return "AdditionalPages/EnterAmount";
                break;
            case "Communal/CommunalTextAccountEnter":
            case "Communal/CommunalAccountEnter":
                if (clienveldeNix.HasVariable("communal_select_value_page_template"))
                    return "Communal/SelectValuePage";

                if (clienveldeNix.HasVariable("ValidationForCommunalChangeService"))
                    return "Communal/CommunalItemsList";

                if (clienveldeNix.HasVariable("communal_template"))
                    return "Communal/CommunalItemsList";

                break;
            default:
                // Order matters: a payment holding several of these variables gets the page of the
                // first one tested.
                if (clienveldeNix.Variables.HasVariable("counters_input_xml"))
                    return "Gioc/DataEnter";

                if (clienveldeNix.Variables.HasNotNullVariable("utilities_input_xml"))
                    return "Utilities/CounterList";

                if (clienveldeNix.Variables.HasNotNullVariable("orders"))
                    return "MiddlewarePages/OrdersList";

                if (clienveldeNix.Variables.HasNotNullVariable("orders_products"))
                    return "MiddlewarePages/OrdersProductsList";

                if (clienveldeNix.Variables.GetValueFor<bool>("amountenter"))
                    return "MiddlewarePages/ServiceMoneyAmountEnter";

                if (clienveldeNix.Variables.HasVariable("sms_data"))
                    return "SmsConfirmPage/SmsConfirmPage";

                if (clienveldeNix.Variables.HasVariable("counters_list"))
                    return "MultiplyServices/CountersValidationInfo";

                if (clienveldeNix.Variables.HasVariable("familnyj_payment_amount"))
                    return "MultiplyServices/FamilnyjBalanceValidationInfo";

                if (clienveldeNix.Variables.HasVariable("familnyj_message"))
                    return "MultiplyServices/FamilnyjValidationInfo";

                // The template page needs both the flag and a template from the service dictionary
                // or from the payment's variables or reserve.
                if (clienveldeNix.HasVariable("need_to_open_payment_template_page"))
                {
                    if (!string.IsNullOrEmpty(_serviceDictionary.GetValue<string?>("Template"))
                        || clienveldeNix.HasVariable("payment_template")
                        || clienveldeNix.HasReservVariable("payment_template"))
                    {
                        // Moving the flag to the reserve makes the template page open only once; a
                        // later call skips this branch.
                        clienveldeNix.MoveToReserv("need_to_open_payment_template_page");

                        return "PaymentTemplate/UserEnter";
                    }
                }

                if (clienveldeNix.HasVariable("communal_select_value_page_template"))
                    return "Communal/SelectValuePage";

                if (clienveldeNix.HasVariable("communal_template"))
                {
                    // Clears the previous results unless a CommunalValidated value is present.
                    if (!clienveldeNix.HasNotNullVariable("CommunalValidated"))
                        clienveldeNix.CommunalInfoContext = null; //clear current results

                    return "Communal/CommunalItemsList";
                }

                break;
        }

        return string.Empty;
    }
    #endregion

    /// <summary>
    /// Acts only when some payments have a non-empty fin_tel_number and some do not; every payment
    /// without one then receives the confirmation variables of the first payment that has one.
    /// Exceptions are logged and swallowed.
    /// </summary>
    public void FillClientConfirmation()
    {
        try
        {
            if (CurrentItem?.Service == null || IsDefaultState)
                return;

            if (!ClienveldeNixs.Any(x => !string.IsNullOrEmpty(x.GetValueFor<string>("fin_tel_number"))))
                return;

            if (!ClienveldeNixs.Any(x => string.IsNullOrEmpty(x.GetValueFor<string>("fin_tel_number"))))
                return;

            var confirmedServ = ClienveldeNixs.FirstOrDefault(x => !string.IsNullOrEmpty(x.GetValueFor<string>("fin_tel_number")));
            if (confirmedServ != null)
            {
                ClienveldeNixs?.Where(x => string.IsNullOrEmpty(x.GetValueFor<string>("fin_tel_number"))).Foreach(serv =>
                {
                    FillClientConfirmationService(confirmedServ, serv);
                });
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    /// <summary>
    /// Skips a target that already has a fin_tel_number variable even if it is empty, while the
    /// donor must hold a non-empty value.
    /// </summary>
    public void FillClientConfirmation(IClienveldeNix clientService)
    {
        if (clientService.HasVariable("fin_tel_number"))
            return;

        var confirmedServ = ClienveldeNixs.FirstOrDefault(x => !string.IsNullOrEmpty(x.GetValueFor<string>("fin_tel_number")));
        
        if (confirmedServ is null)
            return;

        FillClientConfirmationService(confirmedServ, clientService);
    }

    /// <summary>
    /// Copies the full-name variables of the first payment holding client_full_name_id into each
    /// payment without it; nothing happens in the placeholder state or when every payment already
    /// has the id.
    /// </summary>
    public void FillClientFullname()
    {
        try
        {
            if (CurrentItem?.Service == null || IsDefaultState)
                return;

            if (!ClienveldeNixs.Any(x => !x.Variables.HasVariable("client_full_name_id")))
                return;

            if (!ClienveldeNixs.Any(x => !x.Variables.HasVariable("client_full_name_id")))
                return;

            var confirmedServ = ClienveldeNixs.FirstOrDefault(x => x.Variables.HasVariable("client_full_name_id"));
            if (confirmedServ != null)
            {
                ClienveldeNixs?.Where(x => !x.Variables.HasVariable("client_full_name_id")).Foreach(serv =>
                {
                    FillFullNameService(confirmedServ, serv);
                });
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, e.Message);
        }
    }

    /// <summary>
    /// Only sets the flag read through IsPaymentPaused; AddChangeServiceInternal pauses before
    /// loading the multiple-services page.
    /// </summary>
    public void PausePayment()
    {
        IsPaymentPaused = true;
    }

    public void ContinuePayment()
    {
        IsPaymentPaused = false;
    }

    #region PrivateMethods

    /// <summary>
    /// Names copied between payments with the variable type they get on the target; a null type
    /// becomes the enum default.
    /// </summary>
    private readonly Dictionary<string, VariableType?> VarsToFillClientConfirmation = new()
    {
        { "client_confirmed", null },
        { "fin_tel_number", VariableType.Input },
        { "otp_code_ft", VariableType.Input },
        { "client_cns_id", VariableType.System }
    };

    private readonly Dictionary<string, VariableType?> VarsToFillFullName = new()
    {
        { "full_name_comfirmed", null },
        { "payer_first_name", VariableType.Input },
        { "payer_surname", VariableType.Input },
        { "payer_patronymic", VariableType.Input },
        { "client_full_name_id", VariableType.System },
        { "payer_fio", VariableType.Input }
    };

    /// <summary>
    /// Copies only the variables the donor actually has, overwriting the target's values of the
    /// same name.
    /// </summary>
    private void FillClientConfirmationService(IClienveldeNix confirmedService, IClienveldeNix clientServiceToSet)
    {
        VarsToFillClientConfirmation?.Foreach(x =>
        {
            if (confirmedService.HasVariable(x.Key))
                clientServiceToSet.Update(x.Key, confirmedService.Get(x.Key), x.Value.GetValueOrDefault());
        });
    }

    private void FillFullNameService(IClienveldeNix confirmedService, IClienveldeNix clientServiceToSet)
    {
        VarsToFillFullName?.Foreach(x =>
        {
            if (confirmedService.HasVariable(x.Key))
                clientServiceToSet.Update(x.Key, confirmedService.Get(x.Key), x.Value.GetValueOrDefault());
        });
    }

    #endregion

    #region Verification

    /// <summary>
    /// Replaced only by SaveVerification; GroupedTotalPayMax and AddChangeServiceInternal read its
    /// limits.
    /// </summary>
    public VerificationInfo VerificationInfo { get; private set; }

    /// <summary>
    /// Stores the id on the current item as a verification variable and replaces VerificationInfo
    /// with one holding only the methods and the id.
    /// </summary>
    public void SaveVerification(long verificationId, ICollection<VerificationMethod> verificationMethods)
    {
        CurrentItem.Update("verification_id", verificationId, VariableType.Verification);

        VerificationInfo = new VerificationInfo
        {
            VerificationMethods = verificationMethods,
            VerificationId = verificationId
        };
    }

    public bool IsVerified => ClienveldeNixs.Any(x => x.IsVerified);

    #endregion

    /// <summary>
    /// Null when no payment has that id.
    /// </summary>
    public IClienveldeNix this[long payId] => ClienveldeNixs.FirstOrDefault(cs => cs.PaymentId == payId);

    /// <summary>
    /// A payment opted out with allow_duplicate_payments = "1" is never a duplicate. Otherwise it
    /// is one when another payment of the same service has every input variable except pay_sum
    /// matched by name and value text in this payment. A payment of that service with no input
    /// variables matches, since All over an empty set is true.
    /// </summary>
    public bool ContainsVariable(IClienveldeNix clienveldeNix)
    {
        if (clienveldeNix.HasVariable("allow_duplicate_payments", "1"))
            return false;

        var servUserVars = clienveldeNix.Variables.GetAll().Where(x => x.VarType == VariableType.Input && x.Name != "pay_sum");
        return ClienveldeNixs.Where(x => x.ServiceId == clienveldeNix.ServiceId && x != clienveldeNix)
            .Any(s => s.Variables.GetAll().Where(x => x.VarType == VariableType.Input && x.Name != "pay_sum").All(p => servUserVars.Any(v => v.Name == p.Name && v.Value.ToString() == p.Value.ToString())));
    }

    /// <summary>
    /// Shows the confirmation popup and returns true only when the change is outside the
    /// confirmation-free allowance, the payment has need_confirm_client = "1" and no payment is
    /// confirmed yet. Example: allowance 1000 with change 400 returns false; change 1500 opens the
    /// popup. With UseMaxWithoutClientConfirmation off the allowance never applies.
    /// </summary>
    public async Task<bool> CheckIfYouNeedToVerifyClientForChangeService(IClienveldeNix clientService, Func<Task> addService)
    {
        var changeAmount = PaymentsReceiver.ChangeAmount;

        var needToCheckClient = clientService.UseMaxWithoutClientConfirmation
                                && changeAmount <= clientService.PayMaxWithoutClientConfirmation;

        if (!needToCheckClient
            && clientService.HasVariable("need_confirm_client", "1")
            && ClienveldeNixs.All(x => !x.HasVariable("client_confirmed", "1")))
        {
            UIManager.ShowNeedClientConfirmationForChangeServicePopup(addService);
            return true;
        }
        return false;
    }

    public async Task<IClienveldeNix?> AdditionalMobileServiceAsync(decimal? additionalAmount, CancellationToken token = default)
    {
        // The last payment's phone is used unless a payment whose requisites mention tel_number
        // and parcelcode exists; that payment's phone then takes priority.
        var mobileVariable = LastItem.Variables.GetFirst("tel_number");
        var parcelService = ClienveldeNixs.FirstOrDefault(r => r.RequisitesString.Contains("tel_number") && r.RequisitesString.Contains("parcelcode"));
        var secondMobileVariable = parcelService is not null
                                       ? parcelService.Variables.GetFirst("tel_number")
                                       : null;

        if (mobileVariable is null || parcelService is not null)
            mobileVariable = secondMobileVariable;

        if (mobileVariable is null)
            return null;

        // The first lookup passes the extra amount; the fallback uses the parcel phone without it
        // and only when such a payment exists.
        var serv = await _serviceDictionary.FindMobileAdditionalServiceAsync(mobileVariable.Value.ToString()!, false, additionalAmount, token)
                   ?? (secondMobileVariable is not null
                       ? await _serviceDictionary.FindMobileAdditionalServiceAsync(secondMobileVariable.Value.ToString()!, false, token: token)
                       : null);

        if (serv is null)
            return null;

        serv.Name = mobileVariable.Value.ToString();

        // The created payment carries the phone variable and is marked valid, but it is not added
        // to the list; callers decide whether to add it.
        var mobileService = (await _clienveldeNixFactory.CreateAsync(serv.Id, token)).Ok;
        mobileService!.Variables.Update(mobileVariable.Name, mobileVariable.Value, mobileVariable.VarType);
        mobileService.DisplayData = mobileVariable.Value.SafeString();
        mobileService.IsValid = true;
        await mobileService.RefreshState();

        return mobileService;
    }

    /// <summary>
    /// Ignores a null limit or category 0. For a known category, the smaller payment count is kept
    /// when both are set, otherwise whichever is set, and the larger PayMax is kept. Example:
    /// counts 3 and 2 give 2; PayMax 5000 and 8000 give 8000. A new category stores the passed
    /// object itself.
    /// </summary>
    public void UpsertCategoryLimit(CommonCategoryLimit limit, IClienveldeNix? service = null)
    {
        if (limit is null || limit.CommonCategoryId == 0)
            return;

        //Update CategoryLimits property

        if (CategoryLimits.TryGetValue(limit.CommonCategoryId, out var existLimit))
        {
            existLimit.FMPaymentsCount = existLimit.FMPaymentsCount is { } existCount && limit.FMPaymentsCount is { } count
                                   ? Math.Min(count, existCount)
                                   : existLimit.FMPaymentsCount ?? limit.FMPaymentsCount;
            existLimit.PayMaxForCommonCatrgory = Math.Max(existLimit.PayMaxForCommonCatrgory, limit.PayMaxForCommonCatrgory);
        }
        else
        {
            CategoryLimits.Add(limit.CommonCategoryId, limit);
        }

        FillCategoryLimitsToServices(CategoryLimits[limit.CommonCategoryId], service);
    }

    /// <summary>
    /// Removes every payment whose parent is the given payment, then adds the parent through Add so
    /// it becomes current.
    /// </summary>
    public void ReplaceChildervicesWithParentService(IClienveldeNix parentService)
    {
        var service = parentService;
        ClienveldeNixs.RemoveWhere(x => x.ParentService == service);

        this.Add(service);
    }

    private void FillCategoryLimitsToServices(CommonCategoryLimit limit, IClienveldeNix? service = null)
    {
        // Only payments without a limit get it, so an existing limit on a payment is never
        // replaced.
        ClienveldeNixs
            ?.Where(x => x.CategoryLimit is null && x.CommonCategoryId == limit.CommonCategoryId)
            .Foreach(x => x.CategoryLimit = limit);

        // Covers a payment being prepared outside the list, given explicitly or taken as the
        // current item.
        service = service ?? CurrentItem;

        if (!ClienveldeNixs.Any(x => x == service)
            && service.CategoryLimit is null
            && service?.CommonCategoryId == limit.CommonCategoryId)
        {
            service.CategoryLimit = limit;
        }
    }

    /// <summary>
    /// Counts payments of the service's category, with restored ones counted only when valid, plus
    /// one when the service is not yet in the list. Example: limit 2, two in the list and a new
    /// service give 3 &gt; 2, so false with translated message 2766. A null FMPaymentsCount makes
    /// the lifted comparison false, so the check passes.
    /// </summary>
    public bool CheckCountCommonCategoryLimit(out string message, CommonCategoryLimit? commonCategoryLimit = null, IClienveldeNix? service = null)
    {
        message = string.Empty;

        service = service ?? CurrentItem;

        var adjustCnt = !ClienveldeNixs.Any(x => x == service) ? 1 : 0;

        if (service.CommonCategoryId.HasValue
            && (commonCategoryLimit is not null || CategoryLimits.TryGetValue(service.CommonCategoryId.Value, out commonCategoryLimit)))
        {

            if (ClienveldeNixs.Count(x =>
                    (x.PaymentSource.HasFlag(PaymentSource.Restored)
                     && x.IsValid
                     || !x.PaymentSource.HasFlag(PaymentSource.Restored))
                    && x.CommonCategoryId == service.CommonCategoryId) + adjustCnt > commonCategoryLimit!.FMPaymentsCount)
            {
                var isValidEnum = Enum.TryParse<CommonServiceCategory>(service.CommonCategoryId.ToString(), out var categoryEnum);

                var logMessage = $"Перевищено ліміт кількості платежів по категорії {service.CommonCategoryId}" +
                            $"{(isValidEnum ? $" ({categoryEnum})" : string.Empty)}.";

                _logger.LogError(logMessage);
                message = LanguageContext.TranslateWithDefault(2766, "Перевищено допустимий ліміт кількості платежів по категорії сервісу.");
                
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A service included in the category limit fails only when the available amount is negative;
    /// one not included fails when the available amount is below its PayMin. Example: 300
    /// available, PayMin 500, not included, gives false with message 2767. Categories without a
    /// stored limit pass.
    /// </summary>
    public bool CheckAmountCommonCategoryLimit(out string message, IClienveldeNix? service = null)
    {
        message = string.Empty;

        service = service ?? CurrentItem;

        //проверка суммы лимита//
        if (service.CommonCategoryId.HasValue
            && CategoryLimits.TryGetValue(service.CommonCategoryId.Value, out var commonCategoryLimit))
        {
            if (service.IncludedInCategoryLimit && commonCategoryLimit.AvaliablePayMaxForCommonCatrgory < decimal.Zero
                || !service.IncludedInCategoryLimit && commonCategoryLimit.AvaliablePayMaxForCommonCatrgory < service.PayMin)
            {
                var isValidEnum = Enum.TryParse<CommonServiceCategory>(service.CommonCategoryId.ToString(), out var categoryEnum);

                var logMessage = $"Доступна сума для внесення по категорії {service.CommonCategoryId}" +
                                 $"{(isValidEnum ? $" ({categoryEnum})" : string.Empty)} " +
                                 $"менша мінімальної по сервісу PayMaxCategory : {commonCategoryLimit.AvaliablePayMaxForCommonCatrgory:N2}₴ PayMin: {service.PayMin:N2}₴.";

                _logger.LogError(logMessage);
                message = LanguageContext.TranslateWithDefault(2767, "Перевищено допустимий ліміт суми платежів по категорії сервісу.");
                
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Falls back to the current item and does nothing when there is none; the old id is cleared
    /// before a new one is generated for the same service.
    /// </summary>
    public async Task ResetPayId(IClienveldeNix? payment = null, CancellationToken token = default)
    {
        payment = payment ?? CurrentItem;

        if (payment is null)
        {
            return;
        }

        payment.ClearPayId();

        var newPayId = await _uniqueIdGenerator.GeneratePaymentIdAsync(payment.ServiceId, token);

        payment.SetPayId(newPayId);
    }

    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler? PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
