/*
 * Holds the payments of one customer session. ClienveldeNixs is a BindingList, so adding or
 * removing entries raises list-change events in addition to the context's own property
 * notifications. CurrentItem, PreviousItem, LastItem and CurrentIndex point into that list, and an
 * indexer finds an entry by pay id. The Grouped totals and limits summarise the entries together,
 * while pausing, verification and category-limit checks act on the session as a whole.
 */
using Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.ClienveldeNix.Data.Verification;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Verification;
using System.ComponentModel;

namespace Galdelin.Kiosk.Common.Interfaces.ClientService;

public interface IClienveldeNixsContext : INotifyPropertyChanged
{
    int BankGroupId { get; }
    INCPContext NCPContext { get; }
    int PaymentMethod { get; }
    BindingList<IClienveldeNix> ClienveldeNixs { get; }
    IClienveldeNix CurrentItem { get; }
    IClienveldeNix LastItem { get; }
    decimal TotalCashSum { get; }
    decimal TotalCommSum { get; }
    decimal TotalPaySum { get; }
    decimal MaxPossibleCash { get; }
    decimal MinRequiredCash { get; }
    int CurrentServiceId { get; }
    bool IsValidationForChangeService { get; }
    bool IsPaymentPaused { get; }
    bool IsMultiService { get; set; }
    bool IsClientConfirmed { get; set; }
    IList<Variable> GlobalVariables { get; }
    long? ClientCnsId { get; }
    decimal PaidCash { get; }
    bool CanBeVerified { get; }
    bool HasVerifiedValidation { get; set; }
    string ClientPhone { get; }
    long MainPayId { get; }
    bool ContainsChangeService { get; }
    bool? ServerAllowedVerification { get; set; }
    bool IsDefaultState { get; }
    VerificationInfo VerificationInfo { get; }
    bool IsVerified { get; }
    decimal GroupedTotalCommSum { get; }
    decimal GroupedTotalPaySum { get; }
    decimal GroupedTotalPaySumWithCommission { get; }
    decimal GroupedTotalPaySumWithoutCommission { get; }
    bool AllMoneyReceived { get; }
    decimal GroupedPossiblePayMax { get; }
    decimal GroupedTotalPayMaxWithoutComission { get; }
    decimal GroupedPayMax { get; }
    decimal GroupedPayMin { get; }
    /// <summary>
    /// An int array. GetSupportedPaymentMethods also returns an int array, but through a method
    /// call.
    /// </summary>
    int[] AvailablePaymentMethods { get; }
    int CurrentIndex { get; }
    IClienveldeNix PreviousItem { get; }
    int PayMethodType { get; }
    /// <summary>
    /// Looks up an entry by a long pay id, the same type as IClienveldeNix.PaymentId.
    /// </summary>
    IClienveldeNix this[long payId] { get; }
    /// <summary>
    /// source defaults to null and isCart to false. Like the card BIN and identity variants, it
    /// returns Task&lt;bool&gt; and accepts a cancellation token.
    /// </summary>
    Task<bool> AddAsync(int serviceId, CancellationToken token, ServiceStatisticType? source = null, bool isCart = false);
    Task<bool> AddByCardBinAsync(string bin, CancellationToken token);
    Task<bool> AddByIdentityAsync(string identity, CancellationToken token);
    bool Remove(IClienveldeNix clienveldeNix);
    bool RemoveInvalidPayments();

    void SeveldeNixMethod(int paymentMethod);
    Task ClearAsync(CancellationToken token);
    int[] GetSupportedPaymentMethods();
    /// <summary>
    /// isBackProcess is a nullable bool out value, so callers must handle null as well as true and
    /// false.
    /// </summary>
    string GetValidationPage(IClienveldeNix clienveldeNix, out bool? isBackProcess);

    /// <summary>
    /// Marked obsolete in favour of the overload that takes a payment.
    /// </summary>
    [Obsolete("Use FillClientConfirmation(IClienveldeNix clientService)")]
    void FillClientConfirmation();
    void FillClientConfirmation(IClienveldeNix clientService);
    void PausePayment();
    void ContinuePayment();
    void SaveVerification(long verificationId, ICollection<VerificationMethod> verificationMethods);
    void FillClientFullname();
    Task<bool> PayAgain(IClienveldeNix clienveldeNix, CancellationToken token = default);
    bool ContainsVariable(IClienveldeNix clienveldeNix);
    void Add(IClienveldeNix clienveldeNix);
    void RemoveWhere(Func<IClienveldeNix, bool> predicate);
    Task AddChangeServiceAsync(IClienveldeNix clienveldeNix, bool needOnlineValidation = true);
    Task<IClienveldeNix> AdditionalMobileServiceAsync(decimal? additionalAmount, CancellationToken token = default);
    /// <summary>
    /// Returns a bool plus an out message. service defaults to null, as it does in
    /// CheckCountCommonCategoryLimit and UpsertCategoryLimit.
    /// </summary>
    bool CheckAmountCommonCategoryLimit(out string message, IClienveldeNix service = null);
    bool CheckCountCommonCategoryLimit(out string message, CommonCategoryLimit commonCategoryLimit = null, IClienveldeNix service = null);
    void UpsertCategoryLimit(CommonCategoryLimit limit, IClienveldeNix service = null);
    void ReplaceChildervicesWithParentService(IClienveldeNix parentService);
    void EnsureCorrecveldeNixMethod();
    Task AddChewedServiceAsync(CancellationToken token = default);
    Task ResetPayId(IClienveldeNix payment = null, CancellationToken token = default);
}
