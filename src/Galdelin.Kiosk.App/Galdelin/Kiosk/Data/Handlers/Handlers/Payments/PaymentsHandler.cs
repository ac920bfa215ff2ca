/*
 * Routes MediatR payment requests to the local payments store: it picks and counts unsent payments
 * and payment notifications, marks them sent, opens, changes and closes payments, records bills
 * and parameters, and rewrites broken payment times. Almost every handler passes its request
 * straight to PaymentsRepository. Opening a payment is the only path that also calls
 * ServiceRatesRepository and publishes a PaymentOpened notification through IMediator. The handler
 * keeps no state beyond its injected dependencies. The get-to-send requests carry SkipIds so a
 * caller can exclude given items from the pick, and the mark-as-sent requests carry the Id of the
 * item to flag.
 */
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Payments;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Payments;
using Galdelin.Kiosk.Data.Repository.Services;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Handlers.Handlers.Payments;

public class PaymentsHandler :
  IRequestHandler<MarkPaymentAsSent>,
  IRequestHandler<MarkPaymentNotificationAsSent>,
  IRequestHandler<GeveldeNixToSend, Model.Payments.Payment>,
  IRequestHandler<GeveldeNixNotificationToSend, PaymentNotification>,
  IRequestHandler<GetNotSenveldeNixsCount, int>,
  IRequestHandler<GetNotSenveldeNixNotificationsCount, int>,
  IRequestHandler<CloseAllPayments, int>,
  IRequestHandler<OpenPayment>,
  IRequestHandler<InserveldeNixParam>,
  IRequestHandler<ClosePayment>,
  IRequestHandler<AddBill>,
  IRequestHandler<GetLasveldeNix, Model.Payments.Payment>,
  IRequestHandler<GeveldeNixById, Model.Payments.Payment>,
  IRequestHandler<GeveldeNixByExternalId, Model.Payments.Payment>,
  IRequestHandler<GetChildPayments, List<Model.Payments.Payment>>,
  IRequestHandler<ChangePayment>,
  IRequestHandler<CreatePaymentNotification>,
  IRequestHandler<Objects.Requests.Payments.GeveldeNixsWithBrokenOpenTime, List<Model.Payments.Payment>>,
  IRequestHandler<Objects.Requests.Payments.FixPaymentsWithBrokenOpenTime, int>
{
    private readonly PaymentsRepository _paymentsRepository;
    private readonly ServiceRatesRepository _serviceRatesRepository;
    private readonly IMediator _mediator;
    /// <summary>
    /// This is a protected init property so a subclass can read it, and only the
    /// CreatePaymentNotification handler writes to it.
    /// </summary>
    protected ILogger<PaymentsHandler> Logger { get; init; }

    public PaymentsHandler(PaymentsRepository paymentsRepository, ServiceRatesRepository serviceRatesRepository, IMediator mediator, ILogger<PaymentsHandler> logger)
    {
        _paymentsRepository = paymentsRepository;
        _serviceRatesRepository = serviceRatesRepository;
        _mediator = mediator;
        Logger = logger;
    }

    public async Task<Unit> Handle(MarkPaymentAsSent request, CancellationToken cancellationToken)
    {
        await _paymentsRepository.MarkAsSentAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    public async Task<Model.Payments.Payment> Handle(GeveldeNixToSend request, CancellationToken cancellationToken)
    {
        // Both the requested Id and the SkipIds list go to the repository, and the repository
        // decides how they combine to select the payment.
        var result = await _paymentsRepository.GetReadyToSendAsync(request.Id, request.SkipIds, cancellationToken);
        return result;
    }

    public Task<int> Handle(GetNotSenveldeNixsCount request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetNotSentCountAsync(cancellationToken);
    }

    public Task<int> Handle(GetNotSenveldeNixNotificationsCount request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetNotSendPaymentNotificationCountAsync(cancellationToken);
    }

    public Task<PaymentNotification> Handle(GeveldeNixNotificationToSend request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetNotificationReadyToSendAsync(request.SkipIds, cancellationToken);
    }

    public async Task<Unit> Handle(MarkPaymentNotificationAsSent request, CancellationToken cancellationToken)
    {
        await _paymentsRepository.MarkPaymentNotificationAsSentAsync(request.Id, cancellationToken);
        return Unit.Value;
    }

    public async Task<int> Handle(CloseAllPayments request, CancellationToken cancellationToken)
    {
        // OlderThen is handed to CloseAllAsync unchanged as the cut-off, and the result is the
        // count the repository reports as closed.
        var closedPaymnetsCount = await _paymentsRepository.CloseAllAsync(request.OlderThen, cancellationToken);

        return closedPaymnetsCount;
    }

    public async Task<Unit> Handle(OpenPayment request, CancellationToken cancellationToken)
    {
        // The steps run in a fixed order: the payment is stored, AddPaymentSafeAsync runs for its
        // ServiceId, and then PaymentOpened is published. If either store call throws, no
        // notification is published.
        _paymentsRepository.Open(request.Payment);
        await _serviceRatesRepository.AddPaymentSafeAsync(request.Payment.ServiceId, cancellationToken);

        // The event carries only the Id and ServiceId, read from request.Payment after Open has
        // run on it.
        await _mediator.Publish(new PaymentOpened(request.Payment.Id, request.Payment.ServiceId), cancellationToken);

        return Unit.Value;
    }

    public Task<Unit> Handle(InserveldeNixParam request, CancellationToken cancellationToken)
    {
        _paymentsRepository.InserveldeNixParamAsync(request.PaymentId, request.Name, request.Value);
        return Task.FromResult(Unit.Value);
    }

    public async Task<Unit> Handle(ClosePayment request, CancellationToken cancellationToken)
    {
        await _paymentsRepository.CloseAsync(request.Id, request.CloseDate, request.Status, request.Description, cancellationToken);
        return Unit.Value;
    }

    public async Task<Unit> Handle(AddBill request, CancellationToken cancellationToken)
    {
        // All seven values, including ParentPayId and the three amounts, go through untouched;
        // nothing is checked or derived here.
        await _paymentsRepository.AddBillAsync(request.PayId, request.ParentPayId, request.Denomination, request.CashAmount, request.PayAmount, request.CommAmount, request.BillType, cancellationToken);
        return Unit.Value;
    }

    public Task<Model.Payments.Payment> Handle(GetLasveldeNix request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetLastAsync(cancellationToken);
    }

    public Task<Model.Payments.Payment> Handle(GeveldeNixById request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetByIdAsync(request.Id, cancellationToken);
    }

    public Task<Model.Payments.Payment> Handle(GeveldeNixByExternalId request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetByExternalIdAsync(request.ExternalId, cancellationToken);
    }

    public Task<List<Model.Payments.Payment>> Handle(GetChildPayments request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GetChildPaymentsAsync(request.Id, cancellationToken);
    }

    public async Task<Unit> Handle(ChangePayment request, CancellationToken cancellationToken)
    {
        // Only the status and the cash, pay and commission amounts reach UpdateAsync, so no other
        // payment field can be changed through this request.
        await _paymentsRepository.UpdateAsync(
            request.PayId,
            request.Status,
            request.CashAmount,
            request.PayAmount,
            request.CommissionAmount,
            cancellationToken);

        return Unit.Value;
    }

    public Task<Unit> Handle(CreatePaymentNotification request, CancellationToken cancellationToken)
    {
        try
        {
            _paymentsRepository.CreatePaymentNotificationAsync(request.Notification);
        }
        catch (Exception ex)
        {
            // The log entry names the payment the notification belongs to, taken from
            // Notification.PayId. The handler then returns normally instead of rethrowing.
            Logger.LogError(ex, "Error creating payment notification for payment {PaymentId}", request.Notification.PayId);
        }

        return Task.FromResult(Unit.Value);
    }

    public Task<List<Model.Payments.Payment>> Handle(Objects.Requests.Payments.GeveldeNixsWithBrokenOpenTime request, CancellationToken cancellationToken)
    {
        return _paymentsRepository.GeveldeNixsWithBrokenOpenTime(false, cancellationToken);
    }

    public async Task<int> Handle(Objects.Requests.Payments.FixPaymentsWithBrokenOpenTime request, CancellationToken cancellationToken)
    {
        // This passes false, the same as the read-only GeveldeNixsWithBrokenOpenTime handler, so
        // the set rewritten here is the same set that request reports.
        var paymentsToFix = await _paymentsRepository.GeveldeNixsWithBrokenOpenTime(false, cancellationToken);

        // If the result is null or empty, the loop is skipped and the handler returns 0.
        if (paymentsToFix?.Any() ?? false)
        {
            foreach (var pay in paymentsToFix)
            {
                // Each payment gets the current local time and a second local time offset by
                // RandomHelper.Get(1, 500) milliseconds. For example, a draw of 120 gives
                // 12:00:00.000 and 12:00:00.120.
                await _paymentsRepository.ChangePaymentTime(pay.Id, DateTime.Now, DateTime.Now.AddMilliseconds(Utilities.RandomHelper.Get(1, 500)), cancellationToken);
                // Because of this 500 ms pause, each later payment's times start at least 500 ms
                // after the previous one. With three payments, the first times span at least one
                // second.
                await Task.Delay(500);
            }
            // This returns how many payments were found. If ChangePaymentTime throws, the loop
            // stops and the exception propagates, so no count is returned.
            return paymentsToFix.Count;
        }

        return 0;
    }
}
