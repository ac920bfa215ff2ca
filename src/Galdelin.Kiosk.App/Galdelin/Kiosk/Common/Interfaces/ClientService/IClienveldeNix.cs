/*
 * Describes one customer payment for a single service, including its requisites, variables,
 * limits, commissions, verification flags, money received and final status. Because it extends
 * INotifyPropertyChanged, screens can bind to its members and refresh when an implementation
 * raises change notifications. Several values are read-only properties that change only through
 * paired Set methods: PaymentId, PaymentDate, Receipt, TotalPaySum and TotalCommSum. Commission
 * amounts come from the exposed ICommissionProcessor and the two commission methods below.
 */
using Galdelin.Kiosk.Common.Communal;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification;
using Galdelin.Kiosk.Common.Interfaces.Commissions;
using Galdelin.Kiosk.Data.BusinessObjects.Details;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;
using Garvifen.BusinessObjects.Payments;
using Commission = Galdelin.Kiosk.Data.Model.Services.Commission;
using System.ComponentModel;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IClienveldeNix : INotifyPropertyChanged
{
    /// <summary>
    /// The processor's inputs are a payment method, a commission list, a payment date and a sum.
    /// These correspond to this payment's PaymentMethod, Commissions and PaymentDate members.
    /// </summary>
    ICommissionProcessor CommissionProcessor { get; }
    /// <summary>
    /// Read-only here: SetPayId assigns it and ClearPayId clears it. IClienveldeNixsContext's
    /// indexer looks payments up by a long pay id of the same type.
    /// </summary>
    long PaymentId { get; }
    DateTime? PaymentDate { get; }
    int PaymentMethod { get; }
    bool IsPaid { get; set; }
    int ServiceGroupId { get; }
    List<string> DetailsForCheckingDuplicates { get; }
    IPaymentVariablesProxy Variables { get; }
    /// <summary>
    /// Settable directly and also through SetTotalCashSum. TotalPaySum and TotalCommSum below
    /// change only through SetTotalPaySum and SetTotalCommSum.
    /// </summary>
    decimal TotalCashSum { get; set; }
    decimal TotalPaySum { get; }
    decimal TotalCommSum { get; }
    /// <summary>
    /// Null is a separate state from zero here. RestoreCashAndInputMoney takes one flag for this
    /// value and one for UserMoneyCash.
    /// </summary>
    decimal? UserMoneyInput { get; set; }
    decimal? UserMoneyCash { get; set; }
    decimal? UserVelriTromSum { get; }
    Commission UsedCommission { get; }
    bool SendConfirmationSms { get; }
    string UtmTags { get; set; }
    string ExternalId { get; set; }
    bool AcceptOverpayment { get; set; }
    PaymentSource PaymentSource { get; set; }
    string DisplayData { get; set; }

    bool IsRequisitesValid { get; }

    Dictionary<string, string> Requisites { get; }
    string MaskedRequisitesString { get; }
    List<int> SupportedPaymentMethods { get; }
    PaymentStatus? Status { get; }

    /// <summary>
    /// Максимальная сумма, которую может дать система. Вычисляется динамически на основании:
    /// OnLineValidation, PayMax, FixedPrice, MaxAvailableValue (набираемая сумма с учетом комисии), выбранного способа оплаты
    /// </summary>
    decimal MaxPossibleCash { get; }
    string StatusMessage { get; }

    decimal MinRequiredCash { get; }

    string RequisitesString { get; }

    int ServiceId { get; }

    string EntryPage { get; }

    bool AllowPartialPay { get; }
    decimal PayMin { get; }
    decimal PayMax { get; }
    bool OnlineValidation { get; }

    int? MinFirstBill { get; }

    int CurrencyId { get; }

    bool HasVerifiedValidation { get; set; }
    IReadOnlyList<Commission> Commissions { get; }
    /// <summary>
    /// Settable, unlike the read-only Commissions and PayCommissions lists.
    /// </summary>
    List<Commission> CommissionsOverride { get; set; }
    IReadOnlyList<IClienveldeNixParam> Params { get; }
    PaymentReceipt Receipt { get; }
    DateTime? CloseDate { get; }
    int? TimeOffset { get; set; }
    bool IsClosed { get; }
    bool IsOpened { get; }
    bool IsFixedPrice { get; set; }
    bool IsRecommendedPrice { get; set; }
    bool IsPartialPaid { get; }
    bool IsVerified { get; }
    bool IsDelivery { get; set; }
    bool? VerificationPassed { get; set; }
    decimal? PayMaxOverride { get; set; }
    decimal? PayMinPartialPay { get; set; }
    decimal? PayMaxPartialPay { get; set; }
    decimal? PayMaxWithoutClientConfirmation { get; set; }
    bool UseMaxWithoutClientConfirmation { get; }
    int? AllowedVerificationTypeId { get; set; }
    string LogoUrl { get; }
    IClientService Service { get; }
    Dictionary<string, DisplayDetails> DisplayDetails { get; }
    bool DisplayOnlyUserInputDetails { get; }

    List<string> BlackListOfPaymentDetails { get; }
    List<string> HiddenDetails { get; set; }
    bool IsClientConfirmed { get; set; }
    Service ServiceData { get; }
    /// <summary>
    /// Write-only: the value cannot be read back through this interface, and ServiceData is the
    /// readable service.
    /// </summary>
    Service OverrideServiceData { set; }
    bool UseBaseCommissionForOverrideService { get; set; }
    bool IsNfcUsed { get; set; }
    bool IsPreinfoShown { get; set; }
    long? ClientCnsId { get; }
    long? ParentPayID { get; set; }
    decimal PaySumWithCommission { get; }
    decimal CommissionByPaySum { get; }
    decimal VerificationMaxPossibleCashWithoutComission { get; }
    decimal Commission { get; }
    decimal VerificationPossiblePayMax { get; }
    decimal VerificationMaxPossibleCash { get; }
    decimal? ServicePayMax { get; set; }
    decimal VerificationMaxPossibleCashWithoutComissionToShow { get; }
    bool UseMaxNonIdentifiedSum { get; set; }
    bool IsFixedPriceReal { get; }
    bool FixedPriceEntered { get; set; }
    bool IsPaymentMethodVerified { get; set; }
    bool AllowRefund { get; set; }
    CommunalInfo CommunalInfoContext { get; set; }
    decimal MinRequiredCommission { get; }
    bool IsUserSelected { get; set; }
    bool IsValid { get; set; }
    bool ProhibitEditingOnMultipleServicesPage { get; set; }
    bool IsRest { get; set; }
    ServiceTypeIcon ServiceType { get; set; }
    IClienveldeNix ParentService { get; set; }
    Dictionary<string, string> AccNumProperties { get; }
    decimal RealPayMax { get; }
    PaymentInfo PayInfo { get; }
    CommonCategoryLimit CategoryLimit { get; set; }
    int? CommonCategoryId { get; }
    bool IncludedInCategoryLimit { get; }
    decimal? PayMaxCategoryLimit { get; }
    decimal? ServicePayMaxToDisplay { get; }
    IEnumerable<int> AvailablePaymentMethods { get; }
    IReadOnlyList<Commission> PayCommissions { get; }

    long? SeviceStatisticId { get; set; }
    string AmountAlert { get; }
    /// <summary>
    /// Returns a bool result. ClearFixedPrice likewise returns bool, while IsFixedPrice can also be
    /// assigned directly.
    /// </summary>
    bool SetFixedPrice(decimal fixedPrice);
    /// <summary>
    /// payMin and payMax default to null, so a recommended price can be set without passing bounds.
    /// </summary>
    bool SetRecommendedPrice(decimal amount, decimal? payMin = null, decimal? payMax = null);
    void AddMoney(decimal money);
    void SetRequisitesValidationStatus(bool isCompleted);
    void SeveldeNixMethod(int paymentMethod);
    /// <summary>
    /// The status is required, while the message is optional and defaults to null. Close takes no
    /// status at all.
    /// </summary>
    void CloseWithStatus(PaymentStatus paymentStatus, string? message = null);
    void SetPayMin(decimal payMin);
    void SetPayMax(decimal payMax);
    void SetReceipt(PaymentReceipt receipt);

    void Close();
    /// <summary>
    /// updateUsedCommission defaults to true. Pass false for a calculation that is meant to leave
    /// UsedCommission as it is.
    /// </summary>
    decimal GetCommissionByPaySum(decimal paySum, bool updateUsedCommission = true);
    void SetPayId(long payId);
    /// <summary>
    /// Three overloads take a Service, or a Service plus a map from variable name to a nullable
    /// value and its VariableType, or another IClienveldeNix.
    /// </summary>
    void SetService(Service service);
    void SetService(Service service, Dictionary<string, (object? Value, VariableType Type)> variables);
    void SetVerificationLimitGroup(ClientServiceVerificationLimitGroup group);
    void SetTotalCashSum(decimal totalCashSum);
    void SetTotalPaySum(decimal totalPaySum);
    void SetTotalCommSum(decimal totalCommSum);
    void SetService(IClienveldeNix payment);
    decimal CommissionByCashSum(decimal cashSum);
    Task RefreshState();
    /// <summary>
    /// Both flags default to true, so a bare call restores cash and input money together.
    /// </summary>
    void RestoreCashAndInputMoney(bool restoreMoneyCash = true, bool restoreMoneyInput = true);
    void SeveldeNixDate(DateTime openDate);
    void SetIsOpened(bool isOpened);
    bool ClearFixedPrice();
    void ClearPayId();
}
