/*
 * The close of a payment session, which every completion path of PaymentsReceiver ends in
 * (CompleteReceiveAsync, the background and jam closes): intake stops, the session's payments are
 * closed and delivered with their receipts, and the UI is told.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.PR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Processing;

public partial class PaymentsReceiver
{
    /// <summary>
    /// How many more times a close that failed is tried, a second apart.
    /// </summary>
    private const int CompleteReceiveRetries = 3;

    /// <summary>
    /// Closes the session: the validator stops taking money (PR_CLOSING), and each payment that was
    /// opened (it took money) is closed by its sums (ClosePaymentAsync); with an error status the
    /// ones not paid in full are closed with that status. Each closed payment is then delivered to
    /// the processing server and its receipt fetched, a cash-desk payment in the background. The
    /// module returns to PR_WAIT and raises PaymentOkClosed for a paid close or PaymentCancelClosed
    /// otherwise. A close started by the module itself (the gate is taken) also raises
    /// OnNeedFinalizePayments, so the UI shows the final page. Without a forced close nothing is
    /// done unless the session could be closed. A failure is retried, then the module goes to
    /// PR_ERROR and false is returned.
    /// </summary>
    private async Task<bool> CompleteReceiveInternalAsync(PaymentStatus status, CancellationToken cancellationToken, bool force = false, int retryCounter = 0)
    {
        if (!force && !CouldBeClosed())
            return false;

        var payments = _clienveldeNixsContext.ClienveldeNixs.Where(p => p != null).ToList();
        _logger.LogInformation("Закриття {0} платежів зі статусом {1} (спроба {2})", payments.Count, status, retryCounter + 1);

        try
        {
            SetState(PrState.PR_CLOSING);
            await ClearAllImportantVarsAsync(cancellationToken);

            foreach (var payment in payments.Where(p => p.IsOpened && !p.IsClosed))
            {
                if (status != PaymentStatus.PsPaid && !payment.IsPaid && !payment.AllowPartialPay)
                {
                    payment.CloseWithStatus(status, $"Платіж #{payment.PaymentId} закрито з помилкою модуля: {ErrorType}");
                    await ClosePaymentAsync(payment.PaymentId, payment.CloseDate!.Value, payment.Status, payment.StatusMessage, payment, cancellationToken);
                }
                else
                {
                    await ClosePaymentAsync(payment, cancellationToken);
                }

                _logger.LogInformation("Платіж #{0} закрито. Статус = {1}", payment.PaymentId, payment.Status);
            }

            foreach (var payment in payments.Where(p => p.IsClosed))
            {
                if (!string.IsNullOrEmpty(payment.ExternalId))
                {
                    DeliverCashDeskPaymentInBackground(payment);
                    continue;
                }

                if (!await DeliverPaymentAsync(payment, cancellationToken))
                    continue;

                await _mediator.Send(new Galdelin.Kiosk.Data.Handlers.Requests.Payments.MarkPaymentAsSent(payment.PaymentId), cancellationToken);
                var receipt = await GeveldeNixReceiptAsync(payment, cancellationToken);
                if (!string.IsNullOrEmpty(receipt?.Receipt))
                    payment.SetReceipt(receipt);
            }

            SetState(PrState.PR_WAIT);
            if (status == PaymentStatus.PsPaid)
                OnPaymentOkClosed();
            else
                OnPaymentCancelClosed();

            if (!_completeReceiveEvent.IsSet)
                OnNeedFinalizePayments?.Invoke(this, EventArgs.Empty);

            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Помилка закриття платежів: {0}", ex.Message);

            if (retryCounter < CompleteReceiveRetries)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                return await CompleteReceiveInternalAsync(status, cancellationToken, true, retryCounter + 1);
            }

            SetState(PrState.PR_ERROR);
            return false;
        }
    }
}
