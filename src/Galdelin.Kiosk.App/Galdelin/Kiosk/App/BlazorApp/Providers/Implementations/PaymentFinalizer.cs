/*
 * Finalizes a customer's payments and picks the closing screen, both when the payments receiver
 * raises OnNeedFinalizePayments and when callers invoke the completion methods directly. The
 * constructor subscribes to that event and Dispose unsubscribes, so an instance keeps reacting
 * until it is disposed. Completion first asks the receiver to complete receiving, then picks the
 * first page that applies. The cash-desk final page wins when every payment skips the final page,
 * then the receipt page when completion succeeded and a payment carries a receipt, then the error
 * page when cash was paid; otherwise it returns false. A semaphore shared by all instances lets
 * only one completion run at a time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Interfaces;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Implementations;

public class PaymentFinalizer : IPaymentFinalizer, IDisposable
{
    private readonly ILogger                           _logger;
    private readonly IPaymentsReceiver                 _paymentsReceiver;
    private readonly IClienveldeNixsContext            _paymentsContext;
    private readonly State.Interfaces.UI.IAppUIManager _appUIManager;
    private readonly IServiceDictionary                _serviceDictionary;

    public PaymentFinalizer( ILogger<PaymentFinalizer> logger, IPaymentsReceiver paymentsReceiver, 
                             IClienveldeNixsContext paymentsContext, State.Interfaces.UI.IAppUIManager appUIManager, 
                             IServiceDictionary serviceDictionary ) {
        _logger            = logger;
        _paymentsReceiver  = paymentsReceiver;
        _paymentsContext   = paymentsContext;
        _appUIManager      = appUIManager;
        _serviceDictionary = serviceDictionary;
        _paymentsReceiver.OnNeedFinalizePayments += OnNeedFinalizePayments;
    }

    /// <summary>
    /// Returns false for a null or empty payment list; otherwise true only when
    /// CashDeskServiceParams.SkipFinalPage holds for every single payment.
    /// </summary>
    private bool SkipFinalPage() {
        var clienveldeNixs = _paymentsContext.ClienveldeNixs;
        if ( clienveldeNixs == null  ||  clienveldeNixs.Count == 0 ) {
            return false;
        }
        bool SkipFinalPage( IClienveldeNix p ) => CashDeskServiceParams.SkipFinalPage(p, _serviceDictionary);
        return clienveldeNixs.All( SkipFinalPage );
    }

    /// <summary>
    /// True only when there is at least one payment and each is closed with a positive cash sum
    /// covering the user's input, or the pay sum when no input was recorded; e.g. cash 100 against
    /// input null and pay sum 100 passes, cash 80 against 100 fails.
    /// </summary>
    private bool IsCashDeskPaid() {
        var clienveldeNixs = _paymentsContext.ClienveldeNixs;
        return clienveldeNixs?.Count > 0
            && clienveldeNixs.All( p => p.IsClosed && p.TotalCashSum > 0 && p.TotalCashSum >= ( p.UserMoneyInput ?? p.TotalPaySum ) );
    }

    /// <summary>
    /// Success is computed before the context is cleared because it reads the current payments; a
    /// failed clear is only logged, so the cash-desk page still appears.
    /// </summary>
    private async Task LoadCashDeskFinalPageAsync() {
        var success = IsCashDeskPaid();
        _logger.LogInformation("Платіж каси закрито ({Result}): показуємо фінальну сторінку каси", success ? "успішно" : "аварійно");
        try {
            await _paymentsContext.ClearAsync(CancellationToken.None);
        } catch ( Exception ex ) {
            _logger.LogError(ex, "Не вдалося очистити платежі після оплати каси");
        }
        _appUIManager.CloseValidationWindow();
        _appUIManager.LoadCashDeskFinalPage(success);
    }

    /// <summary>
    /// While true, CompleteReceiveAsync refuses to run unless forced; ResetState sets it back to
    /// false.
    /// </summary>
    public bool ValidatorClosed { get; set; }

    /// <summary>
    /// Returns false without calling the receiver when the validator is closed and force is off,
    /// and also when the receiver is null or throws before handing back its task; faults inside the
    /// returned task reach the awaiting caller.
    /// </summary>
    public Task<bool> CompleteReceiveAsync( bool force = false, CancellationToken token = default ) {
        if ( ValidatorClosed  &&  !force ) {
            _logger.LogWarning("Attempted to complete receive while validator is closed and force is not set.");
            return Task.FromResult(false);
        }
        try {
            return _paymentsReceiver?.CompleteReceiveAsync( token, force ) ?? Task.FromResult(false);
        } catch ( Exception generalException ) {
            _logger.LogError("{Message}", generalException.Message);
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Static, so it serialises completion across every PaymentFinalizer instance, not just this
    /// one.
    /// </summary>
    private static readonly SemaphoreSlim _completeAndLoadFinalPageSemaphore = new(1, 1);
    /// <summary>
    /// When the final page is not skipped and a payment already has a receipt, the receipt page is
    /// shown at once without completing the receive; every other case blocks this handler until a
    /// forced completion has chosen the page.
    /// </summary>
    private void OnNeedFinalizePayments( object? sender, EventArgs e ) {
        if ( !SkipFinalPage() ) {
            bool HasPaymentsWithReceipt( IClienveldeNix x ) => !string.IsNullOrEmpty( x?.Receipt?.Receipt );
            if ( _paymentsContext.ClienveldeNixs?.Any( HasPaymentsWithReceipt ) == true ) {
                _appUIManager.LoadFinalPaymentPage();
                return;
            }
        }

        // Проводимо асинхронне завершення транзакцій та подальший процес завантаження кінцевої сторінки
        TaskHelper.RunSync( () => CompleteReceiveAndLoadFinalPageAsync(true) );
    }

    public void ResetState() =>
        ValidatorClosed = false;

    public void Dispose() {
        _paymentsReceiver.OnNeedFinalizePayments -= OnNeedFinalizePayments;
    }

    // Обрабатываем локальные исключения, чтобы все вдруг не сломалось аппликейшен.
    public async Task<bool> CompleteReceiveAndLoadFinalPageSafeAsync( bool force, CancellationToken token = default ) {
        var result = false;
        try {
            _appUIManager.ShowValidationWindow();
            result = await CompleteReceiveAndLoadFinalPageAsync(force, token);
        } catch ( Exception exc ) {
            _logger.Error( exc, exc.Message );
        }
        if ( !result ) {
            // Если произошла ошибка, то сразу закрываем окно валидации и переходим на стартовую страницу
            _appUIManager.CloseValidationWindow();
            _appUIManager.LoadDefaultPage();
        }
        return result;
    }

    public async Task<bool> CompleteReceiveAndLoadFinalPageAsync( bool force, CancellationToken token = default ) {
        // Wait(0) does not block: if another completion holds the semaphore, this call returns
        // true at once, so a Safe caller does not treat it as failure and jump to the default
        // page.
        if ( !_completeAndLoadFinalPageSemaphore.Wait( 0 ) ) {
            _logger.LogWarning("Failed to acquire semaphore for completing receive and loading final page.");
            return true;
        }
        
        try {
            // Evaluated before CompleteReceiveAsync, so the choice uses the payments as they were
            // before completion ran.
            bool skipFinalPage = SkipFinalPage();
            bool dbOk          = await CompleteReceiveAsync(force, token);

            // The cash-desk page is shown even when dbOk is false; its own success flag comes from
            // IsCashDeskPaid.
            if ( skipFinalPage ) {
                await LoadCashDeskFinalPageAsync();
                return true;
            }

            var clienveldeNixs = _paymentsContext.ClienveldeNixs;
            bool HasPaymentsWithReceipt( IClienveldeNix x ) => !string.IsNullOrEmpty( x?.Receipt?.Receipt );
            if ( dbOk     &&
                 clienveldeNixs?.Any( HasPaymentsWithReceipt ) == true ) {
                _appUIManager.LoadFinalPaymentPage();
                return true;
            }

            // Cash was taken but no receipt page was shown, so the error page reports it.
            if ( _paymentsContext.PaidCash > 0 ) {
                _appUIManager.LoadFinalErrorPaymentPage();
                return true;
            }
            
            // No page was loaded; CompleteReceiveAndLoadFinalPageSafeAsync reacts to false by
            // returning to the default page.
            return false;
        } finally {
            _completeAndLoadFinalPageSemaphore.Release();
        }
    }
}
