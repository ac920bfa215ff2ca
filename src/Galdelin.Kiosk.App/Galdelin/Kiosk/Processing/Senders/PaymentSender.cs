/*
 * Uploads stored payments to the server through the client passed in, reading payments and
 * recording their sent state through MediatR requests. A payment with a non-null NcpId is a card
 * payment: it is first confirmed with ConfirmNcpAsync, using the transaction reference, the card
 * number and the payment-info values taken from its param list. Every payment is then mapped to
 * the server model with AutoMapper, sent, and marked as sent. The class can also count unsent
 * payments, fetch a payment by its id, or fetch one given a list of ids that failed to send.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Integration.Api;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.DataKeys;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Galdelin.Kiosk.Processing.Senders;

public class PaymentSender : BaseSender<long, Payment>, IConcreteSender<long, Payment>
{
    private readonly IMediator _mediator;
    private readonly ILogger _logger;
    private readonly IMapper _mapper;

    /// <summary>
    /// Hands the base class a selector that uses a payment's Id as its key.
    /// </summary>
    public PaymentSender(IMediator mediator, IMapper mapper, ILogger logger) : base(payment => payment.Id)
    {
        _mediator = mediator;
        _logger = logger;
        _mapper = mapper;
    }

    public async Task<Payment> GetItemToSend(long id, CancellationToken cancellationToken)
    {
        return await _mediator.Send(new GeveldeNixToSend(id), cancellationToken);
    }

    public override Task<int> GetNotSentItemsCount(CancellationToken cancellationToken)
    {
        return _mediator.Send(new GetNotSenveldeNixsCount(), cancellationToken);
    }

    /// <summary>
    /// Passes the ids whose send already failed to the query that returns the next payment.
    /// </summary>
    protected override async Task<Payment> GetItemToSendInner(List<long> failedSend, CancellationToken cancellationToken)
    {
        return await _mediator.Send(new GeveldeNixToSend(failedSend), cancellationToken);
    }

    protected override async Task<bool> SendItemInnerAsync(Payment payment, IPaymentsApiClient client, CancellationToken cancellationToken)
    {
        _logger.LogInformation($"Отправка платежа #{payment.Id} на сервер... ");

        if (payment.NcpId != null)
        {
            // ExtNcpId and Pan come from the first param with the matching name, or are null when
            // no param has that name.
            InConfirmNcpArgs inArgsAuth = new InConfirmNcpArgs
            {
                NcpId = (int?)payment.NcpId, 
                ExtNcpId = payment.Params.FirstOrDefault(x => x.Name == nameof(PosDataKeys.TransactionRrn))?.Value,
                Pan = payment.Params.FirstOrDefault(x => x.Name == nameof(PosDataKeys.CardNumber))?.Value,
                DataResult = PosParamsToString(payment.Params)
            };

            var result = await client.ConfirmNcpAsync(inArgsAuth, cancellationToken);
            _logger.LogInformation($"Confirm result = {result.Result}. Error = {result.NcpConfirmError}. Message = {result.ClientDisplayMessage}");
        }


        var paymentServer = _mapper.Map<Garvifen.BusinessObjects.Payments.Payment>(payment);
        _logger.LogInformation($"Платіж #{payment.Id}: у БД метод {payment.PaymentMethod}, у запиті PayMethodID {paymentServer.PayMethodID}, " +
            $"ExternalId {payment.ExternalId ?? "-"}, SendDate {payment.SendDate?.ToString("O") ?? "-"}, статус {payment.Status}");
        // The payment is marked as sent only after SendPaymentAsync returns, so if that call
        // throws, the payment stays unsent and true is not returned.
        await client.SendPaymentAsync(paymentServer, cancellationToken);
        _logger.LogInformation($"Платеж #{payment.Id} успешно отправлен на сервер");
        await _mediator.Send(new MarkPaymentAsSent(payment.Id), cancellationToken);
        _logger.LogInformation($"Отправка платежа #{payment.Id} на сервер. ");
        return true;
    }

    /// <summary>
    /// Keeps the params whose Name is in PaymentInfoKeys, in list order, and joins them as
    /// Name=Value; pairs. For example, names X and Y with values 1 and 2 give "X=1;Y=2;", and no
    /// matching params give an empty string.
    /// </summary>
    private string PosParamsToString(List<PaymentParam> paymentParams)
    {
        return paymentParams.Where(x => PosDataKeys.PaymentInfoKeys.Contains(x.Name))
            .Aggregate(string.Empty, (current, paymentParam) => current + $"{paymentParam.Name}={paymentParam.Value};");
    }
}
