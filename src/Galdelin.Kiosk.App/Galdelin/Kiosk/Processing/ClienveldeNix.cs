/*
 * Holds the mutable state of one kiosk payment and derives every money figure from it: the
 * selected service and its limits, the sum the payer entered, the cash inserted so far, and the
 * commission a CommissionProcessor computes for the current payment method. Setters for the
 * entered sum, the prescribed cash, the payment method and the limits all lead into
 * UpdateTotalCashSum or UpdateMaxPossibleCash. Those two recompute the credited sum, the
 * commission, the cash still required and the cash still allowed, and raise PropertyChanged so
 * bound views refresh. Limits are layered: service PayMin and PayMax, a separate maximum for
 * verified clients, a cap for unconfirmed clients, a verification limit group and a shared
 * category limit. Requisites live in the Variables proxy and are rendered as sorted dictionaries,
 * encoded key=value strings and display details, with blacklisted and duplicate entries removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.Common;
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.Commissions;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification;
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.BusinessObjects.Details;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Processing.Commissions;
using Interfaces;
using Interfaces.DB;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;
using Utilities;
using Utilities.ExtensionHelpers;
using PaymentMethodEnum = Galdelin.Kiosk.Data.Enums.PaymentMethod;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;

namespace Galdelin.Kiosk.Processing;

/// <summary>
/// Most computed members read ServiceData on every access. Replacing the service or setting
/// OverrideServiceData therefore changes every limit and commission at once, while the stored
/// totals (TotalPaySum, TotalCommSum, MaxPossibleCash, MinRequiredCash) change only when
/// UpdateTotalCashSum or UpdateMaxPossibleCash runs.
/// </summary>
public class ClienveldeNix : IClienveldeNix, INotifyPropertyChanged
{
    /// <summary>
    /// Created once in the constructor and used by every commission calculation in this class; it
    /// is also exposed through the CommissionProcessor property.
    /// </summary>
    private readonly CommissionProcessor _commissionProcessor;
    private readonly IMapper _mapper;
    private readonly IDBDetailsManager _detailsManager;

    /// <summary>
    /// The base service. When OverrideServiceData is non-null, ServiceData returns that override
    /// instead of this one.
    /// </summary>
    private Service _service;
    /// <summary>
    /// The explicitly set cash and pay sums. Null means the public getters derive a value, which
    /// for a fixed price is based on ServiceData.PayMin.
    /// </summary>
    private decimal? _userMoneyCash;
    private decimal? _userMoneyInput;
    private bool _isFixedPrice;
    private bool _isUserSelected;
    private bool _isRecommendedPrice;
    private bool _isMarkedAsInvalid;
    private bool _isDelivery;
    private bool _isValid;
    /// <summary>
    /// Filled from Params on the first read of DisplayOnlyUserInputDetails and reused after that.
    /// </summary>
    private bool? _displayOnlyUserInputDetails;
    private IClientService _clientService;
    private Service _overrideServiceData;
    private Commission _usedCommission;
    /// <summary>
    /// Assigned only by SetVerificationLimitGroup. IsVerified also requires it to be non-null, so
    /// verified limits are never read while it is missing.
    /// </summary>
    private ClientServiceVerificationLimitGroup _verificationLimitGroup;
    /// <summary>
    /// Only the raw switch. The public UseMaxNonIdentifiedSum getter additionally requires an
    /// unconfirmed client and a configured cap.
    /// </summary>
    private bool _useMaxNonIdentifiedSum = true;
    private bool? _needEnterPhoneNumber;
    private bool? _verificationPassed;
    /// <summary>
    /// Exposed by PayMaxWithoutClientConfirmation only while the client is not confirmed.
    /// </summary>
    private decimal? _payMaxWithoutClientConfirmation;

    private bool IsDisplayedMinOrFixedCommission
    {
        get
        {
            // Read from the kiosk properties on every access, with false passed as the default.
            return KioskPropertyProvider.GetBool(KioskPropertyKeys.ShowMinAndFixedCommission, false);
        }
    }
    
    private bool UseLastHighestCommission
    {
        get
        {
            // Any stored value other than "0" enables this; true is passed as the default.
            return KioskPropertyProvider.Get(KioskPropertyKeys.UseLastHighestCommission, true, val => val != "0");
        }
    }
    
    private bool IsCommissionForFixedPriceFromTotalCashSumEnabled
    {
        get
        {
            // Evaluates to true for any stored value other than "0"; true is passed as the
            // default.
            return KioskPropertyProvider.Get(KioskPropertyKeys.EnableCommissionForFixedPriceFromTotalCashSum, true, value => value != "0");
        }
    }

    protected IServiceDictionary ServiceDictionary { get; init; }
    protected IKioskPropertyProvider KioskPropertyProvider { get; init; }
    protected IPaymentTimeProvider PaymentTimeProvider { get; init; }

    /// <summary>
    /// Variables of these types are left out of DisplayDetails when their value is already shown
    /// under another name.
    /// </summary>
    private static readonly VariableType[] _varTypesToIgnoreDuplicateValues = [VariableType.MaskedProperty];
    /// <summary>
    /// Fallback list used by DetailsForCheckingDuplicates when the service group supplies none.
    /// </summary>
    private readonly List<string> _default_DetailsForCheckingDuplicates = ["tel_number", "acc_number", "card_number"];
    
    /// <summary>
    /// Starts as Card. SeveldeNixMethod checks and changes it, and Commissions filters by it, so it
    /// drives every commission figure.
    /// </summary>
    public int PaymentMethod { get; private set; } = PaymentMethodEnum.Card.GetId();
    
    /// <summary>
    /// Список полей, которые необходимо скрыть в <see cref="DisplayDetails"/>
    /// </summary>
    public List<string> HiddenDetails { get; set; } = [];
    
    /// <summary>
    /// The ??= assignment caches the result, including false, so the dictionary is queried at most
    /// once per instance.
    /// </summary>
    private bool NeedEnterPhoneNumber => _needEnterPhoneNumber ??= ServiceDictionary?.GetValue("NeedEnterPhoneNumber", false) ?? false;

    /// <summary>
    /// SetService is called last because it needs _mapper, which must already be assigned.
    /// </summary>
    public ClienveldeNix(
        long paymentId,
        Service service,
        IMapper mapper,
        ILogger logger,
        IDBDetailsManager detailsManager,
        IServiceDictionary serviceDictionary,
        IKioskPropertyProvider kioskPropertyProvider, 
        IPaymentTimeProvider paymentTimeProvider
    )
    {
        _mapper = mapper;
        _detailsManager = detailsManager;
        ServiceDictionary = serviceDictionary;
        KioskPropertyProvider = kioskPropertyProvider;
        PaymentTimeProvider = paymentTimeProvider;
        _commissionProcessor = new CommissionProcessor();
        PaymentId = paymentId;
        Variables = new PaymentVariablesProxy(logger);
        SetService(service);
    }

    /// <summary>
    /// Supported methods are the distinct payment methods of the service's commissions, or an empty
    /// list when it has none. Params are mapped and built into a tree, and the client-facing
    /// service view is mapped from the same object. Totals are not recomputed here.
    /// </summary>
    public void SetService(Service service)
    {
        _service = service;
        SupportedPaymentMethods = service.Commissions?.Select(x => x.PaymentMethod).Distinct().ToList() ?? [];
        Params = _mapper.Map<List<ClienveldeNixParam>>(service.ServiceParams).GenerateTree().Cast<IClienveldeNixParam>().ToList();
        _clientService = _mapper.Map<ClientServices.ClientService>(service);
    }

    /// <summary>
    /// Replaces the service first, then writes each variable through the Update extension with its
    /// value and variable type. When the dictionary has no items, only the service is replaced.
    /// </summary>
    public void SetService(Service service, Dictionary<string, (object, VariableType)> variables)
    {
        SetService(service);
        
        if (variables.HasItems())
        {
            foreach (var variable in variables)
            {
                this.Update(variable.Key, variable.Value.Item1, variable.Value.Item2);
            }
        }
    }
    
    /// <summary>
    /// Copies the service from another payment. The id and the method are copied only when this
    /// payment has none (zero) and the source has one; SetPayId then applies its own condition.
    /// </summary>
    public void SetService(IClienveldeNix payment)
    {
        SetService(payment.ServiceData);

        if (PaymentId == 0 && payment.PaymentId != 0)
        {
            SetPayId(payment.PaymentId);
        }

        // SeveldeNixMethod throws NotSupportedException if the copied method has no commission in
        // the newly set service.
        if (PaymentMethod == 0 && payment.PaymentMethod != 0)
        {
            SeveldeNixMethod(payment.PaymentMethod);
        }
    }
    
    /// <summary>
    /// Only recalculates MaxPossibleCash, synchronously, and then returns a completed task.
    /// </summary>
    public Task RefreshState()
    {
        UpdateMaxPossibleCash();

        return Task.CompletedTask;
    }

    
    public ICommissionProcessor CommissionProcessor => _commissionProcessor;

    /// <summary>
    /// Every computed limit and commission reads through this property, so an override replaces the
    /// base service everywhere.
    /// </summary>
    public Service ServiceData => OverrideServiceData ?? _service;

    public Service OverrideServiceData
    {
        get => _overrideServiceData;
        set
        {
            _overrideServiceData = value;
            
            // A null value clears the data override but leaves OverrideService as it was.
            if (value != null)
                OverrideService = _mapper.Map<ClientServices.ClientService>(value);
        }
    }

    public long PaymentId { get; set; }

    public long? ParentPayID { get; set; }

    /// <summary>
    /// Accepts a new id only when none is set yet or a receipt already exists; in every other case
    /// the call is ignored.
    /// </summary>
    public void SetPayId(long payId)
    {
        if (PaymentId == 0 || Receipt != null)
        {
            PaymentId = payId;
        }
    }

    public void ClearPayId()
    {
        PaymentId = 0;
    }

    public decimal ServicePayMin => ServiceData.PayMin ?? 0;
    
    /// <summary>
    /// In recommended-price mode the partial minimum wins. Otherwise an entered sum becomes the
    /// minimum itself, so a payer who entered 150 must have at least 150 credited.
    /// </summary>
    public decimal PayMin
    {
        get
        {
            if (IsRecommendedPrice)
            {
                return PayMinPartialPay ?? ServicePayMin;
            }
            
            return UserMoneyInput ?? ServicePayMin;
        }
    }
    
    public decimal PayMax
    {
        get
        {
            // Outside recommended mode the order of precedence is: entered sum, then
            // PayMaxOverride, then the verification-based limit.
            if (IsRecommendedPrice)
            {
                return PayMaxPartialPay ?? VerificationMaxPossibleCashWithoutComission;
            }
            
            var payMax = UserMoneyInput;
            if (payMax.HasValue)
                return payMax.Value;
            
            payMax = PayMaxOverride;
            if (payMax.HasValue)
                return payMax.Value;

            return VerificationMaxPossibleCashWithoutComission;
        }
    }

    /// <summary>
    /// Максимальная сумма.
    /// </summary>
    public decimal? ServicePayMax
    {
        get
        {
            return GetServicePayMax();
        }
        // Writes to the verified or the general limit under the same verification condition that
        // GetServicePayMax uses to read them.
        set
        {
            // ограничение на проведение платежа на сумму больше чем разрешено при верификации
            if (VerificationPassed == true || IsPaymentMethodVerified)
                ServiceData.PayMaxVerified = value;
            else
                ServiceData.PayMax = value;
        }
    }

    /// <summary>
    /// Максимальная сумма для показа клиенту в верифицированных сетях.
    /// Сделано так, потому что лимит на платеж при верификации меньше чем в общем павильоне.
    /// Чтоб не было чувствительности на попытку сделать платеж на 5к в сети с лимитом в 3к, но в общей сети общим печатем 5к.
    /// С програмиской логикой было бы много переделок.
    /// </summary>
    public decimal? ServicePayMaxToDisplay => GetServicePayMax(includeMaxNonIdentifiedSum: false);

    /// <summary>
    /// For a verified client or method, PayMaxVerified is used unless it is 0 or PayMin equals
    /// PayMax; PayMax is the fallback when it is null. The cap for unconfirmed clients is then
    /// applied as a minimum: a service maximum of 15000 with a cap of 5000 gives 5000.
    /// </summary>
    private decimal? GetServicePayMax(bool includeMaxNonIdentifiedSum = true)
    {
        var servicePayMax = (VerificationPassed == true || IsPaymentMethodVerified)
            ? ServiceData.PayMaxVerified == 0 || IsFixedPriceBySum
                ? ServiceData.PayMax // если установлен фиксированный платеж, то этот лимит не действителен
                : ServiceData.PayMaxVerified ?? ServiceData.PayMax // если PayMaxVerified == null, то берется PayMax
            : ServiceData.PayMax;

        // The cap is skipped when the caller excludes it or when UseMaxNonIdentifiedSum is false.
        if (!(UseMaxNonIdentifiedSum && includeMaxNonIdentifiedSum))
            return servicePayMax;

        // With no service maximum, the cap alone is returned, and that value may be null.
        if (servicePayMax is null)
            return PayMaxWithoutClientConfirmation;
        
        // A null cap becomes decimal.MaxValue so that the service maximum stands.
        return Math.Min(PayMaxWithoutClientConfirmation ?? decimal.MaxValue, servicePayMax.Value);
    }

    /// <summary>
    /// Нужно ли использовать максимальную допустимую сумму без идентификации, и лимит для выбранного меседжбокса
    /// т.е. использовать ли <see cref="PayMaxWithoutClientConfirmation"/> и <see cref="ServicePayMax"/>
    /// </summary>
    public bool UseMaxNonIdentifiedSum
    {
        get
        {
            // Turns false by itself once the client is confirmed, because
            // PayMaxWithoutClientConfirmation then returns null.
            return _useMaxNonIdentifiedSum && !IsClientConfirmed && PayMaxWithoutClientConfirmation.HasValue;
        }
        set
        {
            _useMaxNonIdentifiedSum = value;
            
            // Recomputes MaxPossibleCash immediately. RealPayMax and
            // VerificationMaxPossibleCashWithoutComissionToShow toggle this flag, so each of their
            // reads triggers this recalculation twice.
            UpdateMaxPossibleCash();
        }
    }

    public bool IsPaymentMethodVerified { get; set; }

    public bool AllowRefund { get; set; }

    public int ServiceId => ServiceData.Id;

    public int CurrencyId => ServiceData.CurrencyId;

    public int? MinFirstBill => ServiceData.MinFirstBill;

    public string EntryPage => ServiceData.EntryPage;

    public string LogoUrl => ServiceData.Image?.Path;

    public bool OnlineValidation => ServiceData.OnlineValidation;

    public bool AllowPartialPay => ServiceData.AllowPartialPay;

    /// <summary>
    /// Commissions keeps only those for the current PaymentMethod, while PayCommissions returns all
    /// of them. Both build a new list on every read.
    /// </summary>
    public IReadOnlyList<Commission> Commissions => ServiceData.Commissions?.Where(x => x.PaymentMethod == PaymentMethod).ToList() ?? [];
    public IReadOnlyList<Commission> PayCommissions => ServiceData.Commissions?.ToList() ?? [];

    public IReadOnlyList<IClienveldeNixParam> Params { get; private set; }

    public DateTime? PaymentDate { get; private set; }

    public DateTime? CloseDate { get; private set; }

    public int? TimeOffset { get; set; }

    public bool IsClosed => CloseDate.HasValue;

    public bool IsOpened { get; private set; }

    /// <summary>
    /// Commissions are evaluated at the payment open date, or at the current time while no cash has
    /// arrived yet.
    /// </summary>
    private DateTime CommissionDate => PaymentDate ?? DateTime.Now;

    public List<int> SupportedPaymentMethods { get; private set; }

    /// <summary>
    /// Recomputed from ServiceData on every read, unlike SupportedPaymentMethods, which is captured
    /// in SetService.
    /// </summary>
    public IEnumerable<int> AvailablePaymentMethods => PayCommissions?.Select(o => o.PaymentMethod).Distinct();

    public PaymentStatus? Status { get; private set; }

    public string StatusMessage { get; private set; }

    public bool IsRequisitesValid { get; private set; }

    public bool IsPaid { get; set; }


    public IPaymentVariablesProxy Variables { get; }

    /// <summary>
    /// Settable without any recalculation. AddMoney and the UpdateTotalCashSum path are what also
    /// refresh the credited sum, the commission and the limits.
    /// </summary>
    public decimal TotalCashSum { get; set; }

    public decimal TotalPaySum { get; private set; }

    public decimal TotalCommSum { get; private set; }

    /// <summary>
    /// Holds the last non-null entered sum; RestoreCashAndInputMoney puts it back.
    /// </summary>
    public decimal? UserMoneyInputReserv { get; set; }

    /// <summary>
    /// сумма платежа
    /// UserMoneyCash = UserMoneyInput + UserVelriTromSum
    /// </summary>
    public decimal? UserMoneyInput
    {
        // An explicit sum wins. For a fixed, non-recommended price, the sum is the cash amount
        // minus the commission on PayMin, and it is stored through the setter. Otherwise the
        // commission on the cash amount is subtracted: cash 103 with a commission of 3 gives 100.
        // No cash amount gives null.
        get
        {
            if (_userMoneyInput.HasValue)
                return _userMoneyInput.Value;

            var sumWithCommission = UserMoneyCash;
            if (IsFixedPrice && !IsRecommendedPrice)
            {
                var commission = GetCommissionByPaySum(ServiceData.PayMin ?? decimal.Zero);
                
                // Storing through the setter means that a plain read also updates the category
                // limit, recalculates MaxPossibleCash and raises notifications.
                UserMoneyInput = sumWithCommission!.Value - commission;
                return _userMoneyInput;
            }

            return sumWithCommission is { } cashSum ? cashSum - CommissionByCashSum(cashSum) : null;
        }
        set
        {
            // Receives the previous sum and the new sum before the field changes, so the category
            // limit sees both.
            CategoryLimit?.UpdateUsedPayMaxForCommonCatrgory(_userMoneyInput, value);
            // This payment counts toward the category only for a positive sum; null or zero clears
            // the flag.
            IncludedInCategoryLimit = CategoryLimit is not null && value > 0;

            _userMoneyInput = value;

            // A null value does not overwrite the reserve, so a cleared sum can still be restored
            // later.
            if (value.HasValue)
            {
                UserMoneyInputReserv = value;
            }

            UpdateMaxPossibleCash();

            OnPropertyChanged(nameof(UserMoneyInput));
            OnPropertyChanged(nameof(PaySumWithCommission));
            OnPropertyChanged(nameof(CommissionByPaySum));
            OnPropertyChanged(nameof(TotalCommSum));
        }
    }

    public decimal? ReservMoneyCash { get; private set; }

    public decimal? UserMoneyCashReserv { get; set; }

    /// <summary>
    /// Сумма денег к пополнению
    /// </summary>
    public decimal? UserMoneyCash
    {
        // With no explicit value, a fixed, non-recommended price yields PayMin plus its
        // commission, using 1 when PayMin is null: PayMin 200 with a commission of 4 gives 204. In
        // other cases null means no cash amount is prescribed.
        get
        {
            if (_userMoneyCash.HasValue)
                return _userMoneyCash;

            var minSum = ServiceData.PayMin ?? 1;
            if (IsFixedPrice && !IsRecommendedPrice)
            {
                var commSum = GetCommissionByPaySum(minSum);
                return minSum + commSum;
            }

            return null;
        }
        set
        {
            // Assigning an equal value returns early, with no recalculation and no notification.
            if (_userMoneyCash != value)
            {
                _userMoneyCash = value;
                // ReservMoneyCash follows every assignment, including null, whereas
                // UserMoneyCashReserv keeps only non-null values.
                ReservMoneyCash = value;

                if (value.HasValue)
                {
                    UserMoneyCashReserv = value;
                }

                UpdateMaxPossibleCash();

                OnPropertyChanged(nameof(UserMoneyCash));
            }
        }
    }

    public decimal? UserVelriTromSum { get; private set; }

    public Commission UsedCommission
    {
        get => _usedCommission;
        private set
        {
            // Reference comparison, so only assigning a different commission object raises the
            // notification.
            if (value == _usedCommission)
                return;

            _usedCommission = value;
            OnPropertyChanged(nameof(UsedCommission));
        }
    }

    /// <summary>
    /// Минимальная сумма к внесению.
    /// Может отдаваться из вне, использоваться в случае если коммисия берется не по конфигу.
    /// </summary>
    public decimal MinRequiredCash { get; private set; }

    /// <summary>
    /// Максимальная сумма которую можно внести.
    /// </summary>
    public decimal MaxPossibleCash { get; private set; }

    /// <summary>
    /// Комиссии
    /// </summary>
    public decimal Commission => Math.Max(CommissionByPaySum, TotalCommSum);

    /// <summary>
    /// Минимальная комиссия и сдача, если заплатили минимальную комиссию.
    /// </summary>
    public decimal MinRequiredCommission
    {
        get
        {
            if (!IsDelivery)
            {
                return Commission;
            }

            // For a delivery payment with no cash inserted, returns the commission part of the
            // minimum required cash: MinRequiredCash 105 with PayMin 100 gives 5. Otherwise it is
            // the larger of the computed and the accumulated commission.
            return IsDelivery && TotalCashSum > 0
                ? Commission
                : MinRequiredCash - PayMin;
        }
    }

    /// <summary>
    /// Суммарный возможный лимит на несколько платежей.
    /// </summary>
    public decimal VerificationPossiblePayMax => IsVerified
        ? Math.Min(_verificationLimitGroup.PayMaxOverride - _verificationLimitGroup.PaymentsLimitGroup.Sum(cs => cs.UserMoneyInput ?? cs.TotalPaySum),
            ServicePayMax ?? 9999)
        : MaxPossibleCash;

    /// <summary>
    /// Лимит на этот платеж.
    /// </summary>
    public decimal VerificationMaxPossibleCash => IsVerified
        ? Math.Min(_verificationLimitGroup.PayMaxOverride, ServicePayMax ?? 4999)
        : MaxPossibleCash;

    /// <summary>
    /// True only when the variable send_sms equals "1". The flag is passed to every commission
    /// calculation.
    /// </summary>
    public bool SendConfirmationSms => Variables.HasVariable("send_sms", "1");

    public string UtmTags { get; set; }

    public string ExternalId { get; set; }

    /// <summary>
    /// Разрешено ли платить если перекрываем платеж исходя из текущих лимитов.
    /// </summary>
    public bool AcceptOverpayment { get; set; }

    public PaymentSource PaymentSource { get; set; }

    public PaymentReceipt Receipt { get; private set; }
    /// <summary>
    /// An assigned OverrideService takes precedence over the view mapped in SetService.
    /// </summary>
    public IClientService Service => OverrideService ?? this._clientService;
    public IClientService OverrideService { get; set; }

    /// <summary>
    /// Устанавливает фиксированную сумму платежа.
    /// </summary>
    /// <param name="fixedPrice">Желаемая сумма платежа.</param>
    public bool SetFixedPrice(decimal fixedPrice)
    {
        // A null ServicePayMax makes the upper comparison false, so only the minimum is enforced.
        // A rejected price leaves the state unchanged.
        if (fixedPrice < ServicePayMin || fixedPrice > ServicePayMax)
        {
            return false;
        }

        // Uses the full service commission list rather than the method-filtered one and passes
        // true for the fixed-price flag, because IsFixedPrice is only set afterwards. With a
        // commission of 3 on 100, the result is input 100, cash 103 and commission 3.
        var commissionByPaySum = _commissionProcessor.CalculateCommissionByPaySum(
            PaymentMethod, ServiceData.Commissions, CommissionDate, fixedPrice, SendConfirmationSms, true, UseLastHighestCommission, out var usedCommission);

        // Each of these setters recalculates MaxPossibleCash on its own; UpdateTotalCashSum below
        // then refreshes every total from the final values.
        UserMoneyInput = fixedPrice;
        UserMoneyCash = fixedPrice + commissionByPaySum;
        UserVelriTromSum = commissionByPaySum;
        IsFixedPrice = true;

        OnPropertyChanged(nameof(UserMoneyInput));
        OnPropertyChanged(nameof(UserMoneyCash));
        OnPropertyChanged(nameof(UserVelriTromSum));

        UpdateTotalCashSum(TotalCashSum);

        return true;
    }

    /// <summary>
    /// Resets all three sums and the flag. IsFixedPrice can still read true afterwards when the
    /// service's PayMin equals its PayMax.
    /// </summary>
    public bool ClearFixedPrice()
    {
        UserMoneyInput = null;
        UserMoneyCash = null;
        UserVelriTromSum = null;
        IsFixedPrice = false;

        OnPropertyChanged(nameof(UserMoneyInput));
        OnPropertyChanged(nameof(UserMoneyCash));
        OnPropertyChanged(nameof(UserVelriTromSum));

        UpdateTotalCashSum(TotalCashSum);
        return true;
    }

    public bool SetRecommendedPrice(decimal amount, decimal? payMin = null, decimal? payMax = null)
    {
        // The partial bounds are set before SetFixedPrice so that the recommended-mode limits
        // apply. Validation there still uses ServicePayMin and ServicePayMax, and these flags stay
        // set if the price is rejected.
        IsRecommendedPrice = true;
        PayMaxPartialPay = payMax;
        PayMinPartialPay = payMin;
        return SetFixedPrice(amount);
    }

    public void AddMoney(decimal money)
    {
        // Cash accumulates: inserting 50 and then 100 gives a TotalCashSum of 150, and every
        // derived total is recomputed.
        UpdateTotalCashSum(TotalCashSum + money);
    }

    /// <summary>
    /// Records whether requisite validation completed; IsValid keeps its value.
    /// </summary>
    public void SetRequisitesValidationStatus(bool isCompleted)
    {
        IsValid = IsValid;
        IsRequisitesValid = isCompleted;
    }
    
    /// <inheritdoc />
    public void SeveldeNixMethod(int paymentMethod)
    {
        // Validation applies only once a service id is known. NotSpecified is always accepted, and any
        // other method needs at least one commission for it in the service.
        if (ServiceId != 0 && paymentMethod != PaymentMethodEnum.NotSpecified.GetId() && SupportedPaymentMethods.All(x => x != paymentMethod))
            throw new NotSupportedException($"PaymentMethod {paymentMethod} ({paymentMethod.GeveldeNixMethodType()}) not supported");

        PaymentMethod = paymentMethod;
        OnPropertyChanged(nameof(PaymentMethod));

        // Totals are recomputed because the commission list depends on the payment method.
        this.UpdateTotalCashSum(TotalCashSum);
    }

    public void SetPayMin(decimal payMin)
    {
        // Writes straight into ServiceData, which is the override when one is set.
        ServiceData.PayMin = payMin;

        OnPropertyChanged(nameof(PayMin));

        this.UpdateTotalCashSum(TotalCashSum);
    }

    public void SetPayMax(decimal payMax)
    {
        // Goes through the ServicePayMax setter, so for a verified client PayMaxVerified changes
        // instead of PayMax.
        ServicePayMax = payMax;

        OnPropertyChanged(nameof(PayMax));

        this.UpdateTotalCashSum(TotalCashSum);
    }

    public void SetReceipt(PaymentReceipt receipt)
    {
        // A stored receipt lets SetPayId replace an existing id.
        Receipt = receipt;

        OnPropertyChanged(nameof(Receipt));
    }

    /// <summary>
    /// These three setters store a total without recalculation or notification, unlike AddMoney.
    /// </summary>
    public void SetTotalCashSum(decimal totalCashSum)
    {
        TotalCashSum = totalCashSum;
    }

    public void SetTotalPaySum(decimal totalPaySum)
    {
        TotalPaySum = totalPaySum;
    }

    public void SetTotalCommSum(decimal totalCommSum)
    {
        TotalCommSum = totalCommSum;
    }

    public void CloseWithStatus(PaymentStatus paymentStatus, string message)
    {
        Status = paymentStatus;
        StatusMessage = message;

        Close();
    }
    
    public void Close()
    {
        // Setting CloseDate makes IsClosed true; totals are then recomputed with the current cash.
        this.CloseDate = DateTime.Now;

        UpdateTotalCashSum(TotalCashSum);
    }

    /// <summary>
    /// Uses the method-filtered commissions and the current fixed-price flag. By default it also
    /// records which commission applied; GetTotalCommSum and PayInfo read that record afterwards.
    /// </summary>
    public decimal GetCommissionByPaySum(decimal paySum, bool updateUsedCommission = true)
    {
        var comissionSum = _commissionProcessor.CalculateCommissionByPaySum(
            PaymentMethod, this.Commissions.ToList(), CommissionDate, paySum, SendConfirmationSms, IsFixedPrice, UseLastHighestCommission, out var usedCommission);

        if (updateUsedCommission)
            this.UsedCommission = usedCommission;
        
        return comissionSum;
    }

    /// <summary>
    /// Works from inserted cash instead of the credited sum, and never changes UsedCommission.
    /// </summary>
    public decimal CommissionByCashSum(decimal cashSum)
    {
        return _commissionProcessor.CalculateCommissionByCashSum(
                PaymentMethod, this.Commissions.ToList(), CommissionDate, cashSum, SendConfirmationSms, IsFixedPrice, UseLastHighestCommission,
                out _);
    }
    
    public string DisplayData
    {
        // Returns the first variable present in this priority order, so an explicit override beats
        // the stored display value and both beat account fields. Returns an empty string when none
        // is present.
        get => Variables.GetFirst(["display_data_override", "_display_data_", "tran_dest", "tel_number",
                "acc_number", "invoice_no", "invoice_number", "payer_name", "iban"])?.Value?.ToString()
            ?? string.Empty;
        // Writes _display_data_, which comes second in priority, so display_data_override still
        // hides it.
        set => Variables.Update("_display_data_", value, VariableType.Variable);
    }
    
    public bool HasProperties => Variables.GetAllByType(o => o.IsAccNumProperty()).HasItems();

    /// <summary>
    /// Все реквизиты, кроме кэшированных и маскированных
    /// </summary>
    public Dictionary<string, string> Requisites => BuildProperties(t => t.IsProperty());

    /// <summary>
    /// Только маскированные реквизиты
    /// </summary>
    public Dictionary<string, string> AccNumProperties => BuildProperties(t => t.IsAccNumProperty());

    /// <summary>
    /// Names are de-duplicated after trimming, keeping the first match, but the keys keep the
    /// untrimmed name. When a phone number is required and tel_number is absent, the value of
    /// fin_tel_number is copied under tel_number. The result is sorted by key.
    /// </summary>
    private Dictionary<string, string> BuildProperties(Func<VariableType, bool> predicate)
    {
        var props = new Dictionary<string, string>();

        var variables = Variables.GetAllByType(predicate);
        var residentProperties = variables
            .DistinctBy(x => x.Name.Trim())
            .ToDictionary(x => x.Name, ValueFormatter.Trim);
        
        if (NeedEnterPhoneNumber && !residentProperties.ContainsKey("tel_number") && residentProperties.TryGetValue("fin_tel_number", out var val))
            residentProperties["tel_number"] = val;
        
        return residentProperties
            .OrderBy(x => x.Key)
            .ToDictionary();
    }

    public string RequisitesString
    {
        get
        {
            // Encodes ';' and '=' inside values so the key=value; format stays unambiguous: a
            // value 1;2 under key a becomes a=1%3B2;.
            var props = new StringBuilder();

            var orderedProps = AccNumProperties.OrderBy(o => o.Key);
            foreach (var kvp in orderedProps)
            {
                var clearedKey = kvp.Value;
                
                clearedKey = clearedKey
                    .Replace(";", "%3B")
                    .Replace("=", "%3D");
                
                props.Append($"{kvp.Key}={clearedKey};");
            }

            return props.ToString();
        }
    }
    
    public string MaskedRequisitesString
    {
        get
        {
            // Applies the same encoding, then HideMiddle to each value. The order comes from
            // AccNumProperties, which is already sorted by key.
            var props = new StringBuilder();
            foreach (var kvp in this.AccNumProperties)
            {
                var value = ValueFormatter.Trim(kvp.Value);
                
                value = value
                    .Replace(";", "%3B")
                    .Replace("=", "%3D");
                
                props.Append($"{kvp.Key}={value.HideMiddle()};");
            }
            
            return props.ToString();
        }
    }

    /// <summary>
    /// Union drops the duplicates between the stored, default and hidden lists.
    /// </summary>
    public List<string> BlackListOfPaymentDetails => _detailsManager.GetBlacklistDetailsKeys()
        .Union(_detailsManager.BlackListOfPaymentDetailsDefault)
        .Union(HiddenDetails)
        .ToList();
    
    public bool DisplayOnlyUserInputDetails => _displayOnlyUserInputDetails ??=
        this.Params.GetValue<bool>("DisplayOnlyUserInputDetails", false);

    public Dictionary<string, DisplayDetails> DisplayDetails
    {
        get
        {
            // display_data_override and familnyj_message are added first, even when blacklisted or
            // empty. Other variables follow in SortOrder, filtered by type (plain Property only
            // when DisplayOnlyUserInputDetails), not blacklisted and non-empty. _display_data_
            // comes last, and only when neither its name nor its value is already shown.
            var blacklist = BlackListOfPaymentDetails;

            var result = new Dictionary<string, DisplayDetails>();
            var variables = Variables.GetAll()
                .Where(o =>
                    (
                        (!DisplayOnlyUserInputDetails && o.VarType.IsPropertyTypesToShow())
                        || (DisplayOnlyUserInputDetails && o.VarType == VariableType.Property)
                    ) && !blacklist.Contains(o.Name) && !string.IsNullOrEmpty(o.Value?.ToString()))
                .OrderBy(x => x.SortOrder);

            if (Variables.TryGetVariable("display_data_override", out var ddOverride))
                result.Add("display_data_override", new DisplayDetails(ddOverride));

            if (Variables.TryGetVariable("familnyj_message", out var familjnieMessage))
                result.Add("familnyj_message", new DisplayDetails(familjnieMessage));

            foreach (var variable in variables)
            {
                // The first entry for a name wins, so the two added above are never replaced.
                if (result.ContainsKey(variable.Name))
                    continue;

                // A masked property is skipped when the same value is already shown under another
                // name.
                if (_varTypesToIgnoreDuplicateValues.Contains(variable.VarType)
                    && result.Any(x => x.Value.Value == variable.Value?.ToString()))
                {
                    continue;
                }

                switch (variable.Name)
                {
                    case "card_number":
                        result.Add(variable.Name, new DisplayDetails(variable, ((string)variable.Value).HidePan()));
                        break;
                    // Only a 16-character acc_number is masked like a card number; any other
                    // length is shown verbatim.
                    case "acc_number" when ((string)variable.Value).Length == 16:
                        result.Add(variable.Name, new DisplayDetails(variable, ((string)variable.Value).HidePan()));
                        break;
                    default:
                        // The filter above guarantees a non-empty value, so ToString is applied to
                        // a non-null object.
                        result.Add(variable.Name, new DisplayDetails(variable, variable.Value.ToString()));
                        break;
                }
            }

            if (Variables.TryGetVariable("_display_data_", out var ddk) && !result.ContainsKey(ddk.Name) &&
                result.All(x => x.Value.Value != ddk.Value?.ToString()))
                result.Add(ddk.Name, new DisplayDetails(ddk));

            return result;
        }
    }

    /// <summary>
    /// Устанавливает, является ли цена фиксированной (ввод суммы недоступен).
    /// </summary>
    public bool IsFixedPrice
    {
        // True when set explicitly, when a non-zero sum was entered, or when PayMin equals PayMax.
        // Entering any sum therefore locks the price, while IsFixedPriceReal ignores entered sums.
        get
        {
            if (_isFixedPrice == true)
                return true;

            if (_userMoneyInput is not null && _userMoneyInput.Value != decimal.Zero)
                return true;

            return ServiceData.PayMin != null && ServiceData.PayMin == ServiceData.PayMax;
        }
        set
        {
            if (_isFixedPrice != value)
            {
                _isFixedPrice = value;
                // IsFixedPriceReal depends on the same field, so it is announced together with
                // this property.
                OnPropertyChanged(nameof(IsFixedPrice));
                OnPropertyChanged(nameof(IsFixedPriceReal));
            }
        }
    }

    public bool IsFixedPriceReal => _isFixedPrice == true || IsFixedPriceBySum;

    private bool IsFixedPriceBySum => ServiceData.PayMin != null && ServiceData.PayMin == ServiceData.PayMax;

    public bool FixedPriceEntered { get; set; }

    public bool IsRecommendedPrice
    {
        get { return _isRecommendedPrice; }
        set
        {
            if (_isRecommendedPrice != value)
            {
                _isRecommendedPrice = value;
                OnPropertyChanged(nameof(IsRecommendedPrice));
            }
        }
    }

    /// <summary>
    /// A partial payment is satisfied once the credited sum reaches the minimum: PayMin 300 with
    /// TotalPaySum 300 gives true.
    /// </summary>
    public bool IsPartialPaid => IsRecommendedPrice && PayMin <= TotalPaySum;

    /// <summary>
    /// Прошла ли верификация
    /// </summary>
    public bool IsVerified => VerificationPassed == true && _verificationLimitGroup is not null;

    public bool IsClientConfirmed { get; set; }

    /// <summary>
    /// Пройдена ли верификация в сети
    /// </summary>
    public bool? VerificationPassed
    {
        get => _verificationPassed;
        // Raises the notification on every assignment, even when the value is unchanged.
        set
        {
            _verificationPassed = value;
            OnPropertyChanged(nameof(VerificationPassed));
        }
    }

    /// <summary>
    /// Если меседжбокс не верифицирован - лимит в 5000
    /// иначе - минимум из PayMax и лимита на группу кредита
    /// </summary>
    public decimal VerificationMaxPossibleCashWithoutComission
    {
        // Unverified: the partial maximum in recommended mode, otherwise ServicePayMax, or 5000
        // when that is null. Verified: the smaller of the group override and ServicePayMax (or
        // 5000). A category limit then caps the result with the amount it reports for this
        // payment's entered sum.
        get
        {
            decimal maxPossibleCashWithoutComission;

            if (!IsVerified)
            {
                maxPossibleCashWithoutComission = IsRecommendedPrice && PayMaxPartialPay != null
                    ? PayMaxPartialPay.Value
                    : ServicePayMax ?? 5000;
            }
            else
            {
                // ограничиваем сумму платежа до 5к + лимит на группу кредита/дебита
                maxPossibleCashWithoutComission = Math.Min(_verificationLimitGroup.PayMaxOverride, ServicePayMax ?? 5000);
            }

            if (CategoryLimit is not null)
            {
                maxPossibleCashWithoutComission = Math.Min(CategoryLimit.GetAvaliablePayMaxWithoutSum(_userMoneyInput),
                    maxPossibleCashWithoutComission);
            }

            return maxPossibleCashWithoutComission;
        }
    }

    /// <summary>
    /// Максимальная сумма <b>без комиссии</b> с учетом лимитов для категории
    /// </summary>
    public decimal? PayMaxCategoryLimit
    {
        get
        {
            // A null PayMax stays null, and in that case the category limit is not applied.
            var payMax = ServiceData.PayMax;
            if (CategoryLimit is not null && payMax is not null)
            {
                payMax = Math.Min(CategoryLimit.GetAvaliablePayMaxWithoutSum(_userMoneyInput), payMax.Value);
            }

            return payMax;
        }
    }
    
    /// <summary>
    /// Для показа клиенту. <see cref="VerificationMaxPossibleCashWithoutComission"/> без комиссии.
    /// </summary>
    public decimal VerificationMaxPossibleCashWithoutComissionToShow
    {
        get
        {
            // Reaching the code below means the raw switch was true. It is cleared so that
            // ServicePayMax skips the unconfirmed-client cap, then set back to true; each toggle
            // recomputes MaxPossibleCash.
            if (!UseMaxNonIdentifiedSum) //паттерн для вытаскивания лимита без учета общих ограничений
            {
                return VerificationMaxPossibleCashWithoutComission;
            }

            UseMaxNonIdentifiedSum = false;
            var res = VerificationMaxPossibleCashWithoutComission;
            UseMaxNonIdentifiedSum = true;

            return res;
        }
    }

    public bool IsDelivery
    {
        get { return _isDelivery; }
        set
        {
            if (_isDelivery != value)
            {
                _isDelivery = value;
                OnPropertyChanged(nameof(IsDelivery));
            }
        }
    }

    /// <summary>
    /// Переопределенный максимум платежа.
    /// </summary>
    public decimal? PayMaxOverride { get; set; }

    /// <summary>
    /// Минимум для платежа с частичным пополнением. 
    /// Присваивается только тогда, когда платеж частичный, т.е. <see cref="IsRecommendedPrice"/> == <c>TRUE</c>.
    /// </summary>
    public decimal? PayMinPartialPay { get; set; }

    /// <summary>
    /// Максимум для платежа с частичным пополнением. 
    /// Присваивается только тогда, когда платеж частичный, т.е. <see cref="IsRecommendedPrice"/> == <c>TRUE</c>.
    /// </summary>
    public decimal? PayMaxPartialPay { get; set; }

    /// <summary>
    /// Максимальная сумма, которую можно принять без идентификации (<see langword="null"/>, если лимита нет)
    /// </summary>
    public decimal? PayMaxWithoutClientConfirmation
    {
        // A confirmed client has no cap, so null is returned and every check based on it is
        // switched off.
        get => IsClientConfirmed ? null : _payMaxWithoutClientConfirmation;
        set => _payMaxWithoutClientConfirmation = value;
    }
    
    /// <summary>
    /// Использовать ли без идентификации <see cref="PayMaxWithoutClientConfirmation"/>
    /// </summary>
    public bool UseMaxWithoutClientConfirmation
    {
        get
        {
            // True only for an unconfirmed client with a cap, when the prescribed cash (0 if none)
            // is strictly below the cap and the credited sum does not exceed it. A cap of 5000
            // with prescribed cash of 5000 gives false.
            return !IsClientConfirmed && PayMaxWithoutClientConfirmation != null &&
                   (UserMoneyCash ?? decimal.Zero) < PayMaxWithoutClientConfirmation && TotalPaySum <= PayMaxWithoutClientConfirmation;
        }
    }

    public decimal RealPayMax
    {
        get
        {
            // Same toggle pattern as VerificationMaxPossibleCashWithoutComissionToShow: it returns
            // PayMax without the cap for unconfirmed clients.
            if (!UseMaxNonIdentifiedSum) //паттерн для вытаскивания лимита без учета общих ограничений
            {
                return PayMax;
            }

            UseMaxNonIdentifiedSum = false;
            var res = PayMax;
            UseMaxNonIdentifiedSum = true;

            return res;
        }
    }

    /// <summary>
    ///Наименование верификационного расширения при недостаточной сумме на кошельке.
    /// </summary>
    public int? AllowedVerificationTypeId { get; set; }

    /// <summary>
    /// Предупреждающее сообщение пользователю после проведения платежа на экране проведения наличными при пополнении on-line кредита.
    /// </summary>
    public string AmountAlert => Variables.GetValueFor<string>("amount_alert");

    /// <summary>
    /// Для лучшей по отображению в учете сумма введенной комиссии и введенной суммы
    /// </summary>
    public decimal PaySumWithCommission => (UserMoneyInput ?? decimal.Zero) + CommissionByPaySum;

    /// <summary>
    /// Комиссия, рассчитаная исходя из суммы для последующего округления
    /// </summary>
    public decimal CommissionByPaySum => UserMoneyInput is { } paySum
        ? GetCommissionByPaySum(paySum, updateUsedCommission: false)
        : decimal.Zero;

    /// <summary>
    /// Переопределяет комиссии платежа
    /// </summary>
    public List<Commission> CommissionsOverride
    {
        // Reads and writes the commission override on ServiceData, which is the override service
        // when one is set.
        get => ServiceData.CommissionsOverride;
        set => ServiceData.CommissionsOverride = value;
    }

    /// <summary>
    /// Используется для обработки ситуаций, когда переопределяем комиссию 
    /// </summary>
    public bool UseBaseCommissionForOverrideService { get; set; }

    public bool IsNfcUsed { get; set; }

    public bool IsPreinfoShown { get; set; }

    public long? ClientCnsId => Variables.GetValueFor<long?>("client_cns_id");

    public bool HasVerifiedValidation { get; set; }

    public CommunalInfo CommunalInfoContext { get; set; }

    public bool IsUserSelected
    {
        get => _isUserSelected;
        set => _isUserSelected = value;
    }

    public bool IsValid { get; set; }

    /// <summary>
    /// Запрещает изменение платежа: и переход по платежам, с других страниц, и очистка данного платежа по кнопке внизу страницы
    /// </summary>
    public bool ProhibitEditingOnMultipleServicesPage { get; set; }

    public bool IsRest { get; set; }

    public ServiceTypeIcon ServiceType { get; set; }

    /// <summary>
    /// Нужен для выделения по Id запроса к сервису статистики (подтверждения об оплате), если чек сохранен только в станстике
    /// </summary>
    public long? SeviceStatisticId { get; set; }

    public IClienveldeNix ParentService { get; set; }

    private decimal FixedPriceTotalPaySum
    {
        get
        {
            // Expected cash for a fixed price is the entered sum plus its commission; otherwise
            // the inserted cash is used. The callers compare this with TotalCashSum to detect cash
            // that differs from the expected amount, and the call also updates UsedCommission.
            decimal totalPaySum = TotalCashSum;

            if (IsFixedPrice && UserMoneyInput is not null)
                totalPaySum = UserMoneyInput.Value + GetCommissionByPaySum(UserMoneyInput.Value);

            return totalPaySum;
        }
    }

    public int ServiceGroupId => ServiceData?.ServiceGroupId ?? 0;

    public List<string> DetailsForCheckingDuplicates => 
        ServiceData?.ServiceGroup?.DetailsForCheckingDuplicates.GetNullableList(['|'], _default_DetailsForCheckingDuplicates);

    /// <summary>
    /// сумма комиссии
    /// </summary>
    public decimal GetTotalCommSum()
    {
        // Before any cash, when this display is configured, shows the commission on the entered
        // sum or on PayMin (1 if neither is set). That happens only when the applied commission
        // has a fixed sum or a minimum.
        if (TotalCashSum == 0 && IsDisplayedMinOrFixedCommission)
        {
            var payMin = (UserMoneyInput ?? ServiceData.PayMin) ?? 1;
            var commission = GetCommissionByPaySum(payMin);
            if (UsedCommission is { Sum: not null } or { Min: not null })
            {
                return commission;
            }
        }

        if (IsFixedPrice && !IsRecommendedPrice)
        {
            // For card payments with the setting enabled and cash differing from the expected
            // amount, the commission is taken on the whole inserted cash as a pay sum, capped at
            // that cash.
            if (PaymentMethod.GeveldeNixMethodType() == PaymentMethodTypes.Card
                && IsCommissionForFixedPriceFromTotalCashSumEnabled
                && FixedPriceTotalPaySum != TotalCashSum)
            {
                var sumCommission = GetCommissionByPaySum(TotalCashSum);
                return TotalCashSum < sumCommission ? TotalCashSum : sumCommission;
            }

            // Otherwise the commission is the one on the entered sum, capped at the cash: a
            // commission of 3 with only 2 inserted gives 2.
            var commissionByInputMoney = GetCommissionByPaySum(UserMoneyInput!.Value);
            return commissionByInputMoney > TotalCashSum ? TotalCashSum : commissionByInputMoney;
        }

        // For a free amount, everything not credited is commission, so this relies on TotalPaySum
        // having been computed first.
        return TotalCashSum - TotalPaySum;
    }

    /// <summary>
    /// сумма платежа
    /// </summary>
    public decimal GetTotalPaySum()
    {
        decimal commission;
        if (PaymentMethod.GeveldeNixMethodType() == PaymentMethodTypes.Invoice)
        {
            // Invoice payments take the commission from the entered sum, so they require
            // UserMoneyInput to be set.
            commission = GetCommissionByPaySum(UserMoneyInput!.Value);
        }
        else if (IsFixedPrice && !IsRecommendedPrice)
        {
            if (IsCommissionForFixedPriceFromTotalCashSumEnabled && FixedPriceTotalPaySum != TotalCashSum)
            {
                var sumCommission = GetCommissionByPaySum(TotalCashSum);
                commission = TotalCashSum < sumCommission ? TotalCashSum : sumCommission;
            }
            else
                commission = GetCommissionByPaySum(UserMoneyInput!.Value);
        }
        else
        {
            // A free amount takes the commission from the inserted cash.
            commission = CommissionByCashSum(TotalCashSum);
        }

        var totalPaySum = TotalCashSum - commission;
        // Clamped at zero: cash 2 with a commission of 3 credits 0.
        totalPaySum = totalPaySum < decimal.Zero ? decimal.Zero : totalPaySum;

        // With overpayment accepted, the credited sum is capped at the entered sum: input 100 with
        // a computed 120 credits 100.
        if (AcceptOverpayment && IsFixedPrice && UserMoneyInput != null && totalPaySum > UserMoneyInput)
            totalPaySum = UserMoneyInput.Value;

        return totalPaySum;
    }

    /// <summary>
    /// сумма к зачислению. сумма минимально необходимая для внесения одной или несколькими купюрами. купюру принимаем на всю сумму (кроме фиксированных)
    /// </summary>
    public decimal GetMinRequiredCash()
    {
        if (IsPaid)
        {
            return decimal.Zero;
        }

        decimal totalCash;
        // When a partial minimum exceeds the prescribed cash, the difference is required. The
        // comparison is false while UserMoneyCash is null.
        if (IsRecommendedPrice && PayMinPartialPay != null && UserMoneyCash < PayMinPartialPay)
        {
            return PayMinPartialPay.Value - UserMoneyCash ?? default;
        }

        // A prescribed cash amount is returned in full, whatever cash has already been inserted.
        if (UserMoneyCash != null)
        {
            return UserMoneyCash.Value;
        }

        // Otherwise PayMin plus its commission, minus inserted cash; this can go negative, for
        // example PayMin 100, commission 3 and 150 inserted give -47.
        var minCommission = GetCommissionByPaySum(ServiceData.PayMin ?? decimal.Zero);
        totalCash = (ServiceData.PayMin ?? decimal.Zero) + minCommission;

        return totalCash - TotalCashSum;
    }

    /// <summary>
    /// Writes the fields directly, bypassing the setters, so MaxPossibleCash is not recalculated.
    /// The category limit still receives the old and the restored entered sum.
    /// </summary>
    public void RestoreCashAndInputMoney(bool restoreMoneyCash = true, bool restoreMoneyInput = true)
    {
        if (restoreMoneyCash)
            _userMoneyCash = UserMoneyCashReserv;

        if (restoreMoneyInput)
        {
            CategoryLimit?.UpdateUsedPayMaxForCommonCatrgory(_userMoneyInput, UserMoneyInputReserv);
            IncludedInCategoryLimit = CategoryLimit is not null && UserMoneyInputReserv > 0;

            _userMoneyInput = UserMoneyInputReserv;
        }
        
        OnPropertyChanged(nameof(TotalCommSum));
        OnPropertyChanged(nameof(PaySumWithCommission));
    }

    public void SeveldeNixDate(DateTime openDate)
    {
        PaymentDate = openDate;

        OnPropertyChanged(nameof(PaymentDate));
    }

    public void SetIsOpened(bool isOpened)
    {
        IsOpened = isOpened;

        OnPropertyChanged(nameof(IsOpened));
    }

    public PaymentInfo PayInfo
    {
        get
        {
            // Calling GetCommissionByPaySum on the inserted cash refreshes UsedCommission before
            // it is read below.
            var totalCommissionSum = GetCommissionByPaySum(TotalCashSum);

            if (UsedCommission != null)
            {
                return new PaymentInfo(
                    PayMin,
                    PayMax,
                    ServiceData.Currency?.ShortName,
                    UsedCommission.Rate,
                    UsedCommission.Sum,
                    UsedCommission.Min,
                    UsedCommission.Max,
                    TotalCommSum,
                    TotalPaySum,
                    TotalCashSum,
                    UsedCommission.Id);
            }

            // When no commission applied, the rate fields are null and the commission id is zero.
            return new PaymentInfo(
                PayMin,
                PayMax,
                ServiceData.Currency?.ShortName,
                null,
                null,
                null,
                null,
                TotalCommSum,
                TotalPaySum,
                TotalCashSum,
                decimal.Zero);
        }
    }

    /// <summary>
    /// Лимит для платежа в категории
    /// </summary>
    public CommonCategoryLimit CategoryLimit { get; set; }
    
    /// <summary>
    /// Категория платежа
    /// </summary>
    public int? CommonCategoryId => ServiceData?.ServiceCategory?.CommonServiceCategoryId;

    /// <summary>
    /// Вошла ли сумма платежа в categoryLimit
    /// </summary>
    public bool IncludedInCategoryLimit { get; private set; } 

    /// <summary>
    /// Обновляет сумму внесенных средств.
    /// Пересчитывает проведенную сумму.
    /// С учетом комиссии.
    /// </summary>
    /// <param name="totalCashSum">Новое значение внесенной суммы</param>
    private void UpdateTotalCashSum(decimal totalCashSum)
    {
        TotalCashSum = totalCashSum;
        // The credited sum is computed before the commission because GetTotalCommSum falls back to
        // TotalCashSum minus TotalPaySum.
        TotalPaySum = GetTotalPaySum();
        TotalCommSum = GetTotalCommSum();

        // Runs before IsPaid and MinRequiredCash, which read the totals just stored.
        UpdateMaxPossibleCash();

        // Paid when the credited sum reaches PayMin and either no sum was entered or the cash
        // covers the prescribed cash. Input 100 with prescribed cash 103 becomes paid once 103 is
        // inserted.
        IsPaid = TotalPaySum >= PayMin && (this.UserMoneyInput is null || this.UserMoneyCash is not null && this.TotalCashSum >= this.UserMoneyCash);
        MinRequiredCash = GetMinRequiredCash();

        // The first positive cash fixes PaymentDate, which then also fixes CommissionDate for all
        // later commission calculations.
        if (PaymentDate is null && TotalCashSum > decimal.Zero)
        {
            SeveldeNixDate(PaymentTimeProvider.GetPayOpenTime(this));
        }

        OnPropertyChanged(nameof(TotalCashSum));
        OnPropertyChanged(nameof(TotalPaySum));
        OnPropertyChanged(nameof(TotalCommSum));
        OnPropertyChanged(nameof(TotalCommSum));
        OnPropertyChanged(nameof(MaxPossibleCash));
        OnPropertyChanged(nameof(MinRequiredCash));
        OnPropertyChanged(nameof(UsedCommission));
        OnPropertyChanged(nameof(PaymentDate));
        OnPropertyChanged(nameof(IsPaid));
    }

    /// <summary>
    /// Пересчитывает максимально возможную для внесения сумму (комиссию)
    /// </summary>
    private void UpdateMaxPossibleCash()
    {
        if (IsRecommendedPrice)
        {
            // Recommended mode converts the partial or verification maximum into cash through
            // CalculateMaxPossibleCash.
            MaxPossibleCash = CalculateMaxPossibleCash(PayMaxPartialPay ?? VerificationMaxPossibleCashWithoutComission);
        }
        else if (UserMoneyCash != null)
        {
            // With prescribed cash, the remainder is allowed. Without overpayment it goes negative
            // once more cash than that was inserted.
            MaxPossibleCash = AcceptOverpayment
                ? Math.Max(decimal.Zero, UserMoneyCash.Value - TotalCashSum)
                : UserMoneyCash.Value - TotalCashSum;
        }
        else
        {
            // With no service maximum, 4999 is used as is, without subtracting inserted cash.
            MaxPossibleCash = ServicePayMax is null
                ? 4999
                : CalculateMaxPossibleCash(ServicePayMax.Value);
        }
    }

    /// <summary>
    /// сумма к зачислению. сумма максимально возможная для внесения. все наши купюры доступные кептуру принимаем на всю сумму (кроме фиксированных)
    /// </summary>
    /// <param name="payMax">максимальная сумма</param>
    private decimal CalculateMaxPossibleCash(decimal payMax)
    {
        // Converts a credited maximum into cash: the maximum plus its commission minus inserted
        // cash. A maximum of 5000 with a commission of 50 and 1000 inserted gives 4050.
        // UsedCommission is left unchanged.
        return payMax + GetCommissionByPaySum(payMax, updateUsedCommission: false) - TotalCashSum;
    }

    public void SetVerificationLimitGroup(ClientServiceVerificationLimitGroup group)
    {
        // Limits are not recomputed here; the group takes effect on the next read or recalculation
        // once VerificationPassed is true.
        _verificationLimitGroup = group;
    }

    public override string ToString()
    {
        // Prefers the client-facing service name and falls back to the service data name, then to
        // an empty string.
        return $"{Service?.Name ?? ServiceData?.Name ?? string.Empty} (ServiceId: {ServiceId})";
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // Null-conditional, so raising a notification with no subscribers does nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
