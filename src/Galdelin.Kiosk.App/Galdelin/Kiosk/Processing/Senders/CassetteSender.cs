/*
 * Reports cassette installs to the server one at a time. It asks for a cassette with
 * GetOpenedCassetteToSend and the skip list, maps it to the server Cassette, calls
 * OpenCassetteAsync and then marks it sent locally.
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
    /// <summary>
    /// Shares BaseSender&lt;long, Cassette&gt; with EncashmentSender. While either of them is
    /// sending a cassette id, the other gets false for that same id.
    /// </summary>
    public class CassetteSender : BaseSender<long, Cassette>
    {
        private readonly IMediator _mediator;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;

        public CassetteSender(IMediator mediator, IMapper mapper, ILogger logger) : base(cassette => cassette.Id)
        {
            _mediator = mediator;
            _mapper = mapper;
            _logger = logger;
        }

        public override Task<int> GetNotSentItemsCount(CancellationToken cancellationToken)
        {
            return _mediator.Send(new GetNotSendCassettesCount(true, false), cancellationToken);
        }

        protected override Task<Cassette> GetItemToSendInner(List<long> skipIds, CancellationToken cancellationToken)
        {
            return _mediator.Send(new GetOpenedCassetteToSend(skipIds), cancellationToken);
        }

        protected override async Task<bool> SendItemInnerAsync(Cassette item, IPaymentsApiClient client, CancellationToken cancellationToken)
        {
            _logger.LogInformation($"Отправка установки кассеты #{item.Id} на сервер...  ");
            var cassette = _mapper.Map<Garvifen.BusinessObjects.Cassette>(item);

            // The cassette is marked sent only after the server call returns. If the call throws,
            // the cassette stays unsent and the exception goes to the caller. When nothing throws,
            // the result is always true.
            await client.OpenCassetteAsync(cassette, cancellationToken);

            _logger.LogInformation($"Установка кассеты #{item.Id} успешно отправлена на сервер");

            await _mediator.Send(new MarkOpenedCassetteAsSend(item.Id), cancellationToken);
            _logger.LogInformation($"Отправка установки кассеты #{item.Id} на сервер. ");
            return true;
        }
    }
}
