/*
 * Reports cassette collections to the server. It asks for a cassette with GetClosedCassetteToSend
 * and the skip list. When the cassette has an ExternalId, it first pushes every unsent payment
 * through the shared PaymentSender. Then it calls CloseCassetteAsync and marks the cassette sent
 * locally.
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
    public class EncashmentSender : BaseSender<long, Cassette>
    {
        private readonly IMediator _mediator;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly PaymentSender _paymentSender;


        public EncashmentSender(IMediator mediator, IMapper mapper, ILogger logger, PaymentSender paymentSender) : base(cassette=>cassette.Id)
        {
            _mediator = mediator;
            _mapper = mapper;
            _logger = logger;
            _paymentSender = paymentSender;
        }

        public override Task<int> GetNotSentItemsCount(CancellationToken cancellationToken)
        {
            // Uses the same count request as CassetteSender, with the two flags swapped.
            return _mediator.Send(new GetNotSendCassettesCount(false, true), cancellationToken);
        }

        protected override Task<Cassette> GetItemToSendInner(List<long> skipIds, CancellationToken cancellationToken)
        {
            return _mediator.Send(new GetClosedCassetteToSend(skipIds), cancellationToken);
        }

        protected override async Task<bool> SendItemInnerAsync(Cassette item, IPaymentsApiClient client, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Отправка инкассации кассеты #{item.Id} на сервер... ");

            // When the payment push returns false, the cassette is deferred without calling the
            // server. ProcessPayment then keeps its id in the failure list, and the cassette comes
            // back in a later pass.
            if (!string.IsNullOrEmpty(item.ExternalId) && !await SendUnsenveldeNixsAsync(item, client, cancellationToken))
                return false;

            var cassette = _mapper.Map<Garvifen.BusinessObjects.Cassette>(item);

            // The cassette is marked sent only after this call returns, so a throw leaves it
            // unsent.
            await client.CloseCassetteAsync(cassette, cancellationToken);

            _logger.LogInformation($"Инкассации кассеты #{item.Id} успешно отправлена на сервер");

            await _mediator.Send(new MarkClosedCassetteAsSend(item.Id), cancellationToken);
            _logger.LogInformation($"Отправка инкассации кассеты #{item.Id} на сервер. ");
            return true;
        }

        /// <summary>
        /// Loops until the payment query returns null, using an empty skip list and no close-date
        /// filter. If any payment is already in process, SendItem returns false and the whole push
        /// stops with false. Exceptions from a payment send propagate out of the collection send.
        /// </summary>
        private async Task<bool> SendUnsenveldeNixsAsync(Cassette cassette, IPaymentsApiClient client, 
            CancellationToken cancellationToken)
        {
            var skipped = new List<long>();

            Payment item;
            while ((item = await _paymentSender.GetItemToSend(skipped, cancellationToken)) != null)
            {
                _logger.LogInformation($"Відправка платежу #{item.Id} перед закриттям касети #{cassette.Id} (операція {cassette.ExternalId})");
                var success = await _paymentSender.SendItem(item, client, cancellationToken);
                if (!success)
                {
                    _logger.LogInformation($"Платіж #{item.Id} вже відправляється, закриття касети #{cassette.Id} відкладено");
                    return false;
                }
            }

            return true;
        }
    }
}
