/*
 * Uploads payment notifications one at a time. It asks for one with GeveldeNixNotificationToSend
 * and the skip list, maps it to the server PaymentNotification, sends it with
 * SendNotificationAsync and then marks it sent by PayId.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Integration.Api;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;

namespace Galdelin.Kiosk.Processing.Senders
{
    public class PaymentNotificationSender : BaseSender<long, PaymentNotification>
    {
        private readonly IMediator _mediator;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;

        /// <summary>
        /// Items are keyed by PayId. Both the failure lists and the in-process set therefore treat
        /// notifications that share a PayId as one item.
        /// </summary>
        public PaymentNotificationSender(IMediator mediator, IMapper mapper, ILogger logger) : base(notification => notification.PayId)
        {
            _mediator = mediator;
            _mapper = mapper;
            _logger = logger;
        }

        public override Task<int> GetNotSentItemsCount(CancellationToken cancellationToken)
        {
            // Feeds the loop's pending check: a positive count lets a due pass try an upload.
            return _mediator.Send(new GetNotSenveldeNixNotificationsCount(), cancellationToken);
        }

        protected override Task<PaymentNotification> GetItemToSendInner(List<long> skipIds, CancellationToken cancellationToken)
        {
            return _mediator.Send(new GeveldeNixNotificationToSend(skipIds), cancellationToken);
        }

        protected override async Task<bool> SendItemInnerAsync(PaymentNotification item,
            IPaymentsApiClient client, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Отправка {item.NotifyBy} о платежа #{item.PayId} на сервер... ");
            var paymentNotifiation = _mapper.Map<Garvifen.BusinessObjects.Payments.PaymentNotification>(item);

            // MarkPaymentNotificationAsSent runs only after the server call returns, so a throw
            // leaves the notification unsent for a later pass. Every path that does not throw
            // returns true.
            await client.SendNotificationAsync(paymentNotifiation, cancellationToken);

            _logger.LogInformation($"{item.NotifyBy} #{item.PayId} успешно отправлен на сервер");

            await _mediator.Send(new MarkPaymentNotificationAsSent(item.PayId), cancellationToken);

            _logger.LogInformation($"Отправка {item.NotifyBy} #{item.PayId} на сервер завершена.");
            return true;
        }
    }
}
