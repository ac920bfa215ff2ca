/*
 * Every 10 seconds, while the network is connected, runs one pass of a background loop. Each pass
 * switches payment intake on or off by the number of unsent payments, from time to time asks for
 * idle payments to be closed, and uploads at most one pending item of each kind: payment, payment
 * notification, cassette collection and cassette install. Each kind has its own sender and its own
 * failure list of ids to skip. DeliverUndeliveredPayments is reached through the MediatR request
 * of the same name and reuses the payment sender outside the loop. StopAsync cancels the loop
 * started by StartAsync and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Common.Requests;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Handlers.Requests.Payments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Processing.Senders;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Exceptions;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using static Utilities.PaymentProcessing;

namespace Galdelin.Kiosk.Processing
{
    public class PaymentsSender : IHostedService, IRequestHandler<DeliverUndeliveredPayments>
    {
        private readonly IMediator _mediator;
        private readonly ILogger<PaymentsSender> _logger;
        private readonly IPaymentsApiClient _paymentsApiClient;
        private readonly INetworkDeviceManager _networkDeviceManager;
        private readonly IClienveldeNixsContext _clienveldeNixsContext;
        private Task _senderTask;
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// 	Maximum items to start stop receive and enable
        /// </summary>
        private readonly int _notSendPaymentsLimit;

        private readonly PaymentSender _paymentSender;
        private readonly PaymentNotificationSender _pnSender;
        private readonly EncashmentSender _encashmentSender;
        private readonly CassetteSender _cassetteSender;

        private const int PaymentClosingInterval = 2;           // Время в минутах, в течении которого закрываем платежки после последнего добавления. 
        private const int TimeSincePaymentOpening = 2;          // Время в минутах: сколько платежка должна быть открыта, прежде чем она закроется

        private readonly ICollection<INotSentItemsCounter> _notSentItemsCounter;

        public PaymentsSender(IMediator mediator, IMapper mapper, ILogger<PaymentsSender> logger,
            IPaymentsApiClient paymentsApiClient, INetworkDeviceManager networkDeviceManager,
            IClienveldeNixsContext clienveldeNixsContext)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _mediator = mediator;
            _logger = logger;
            _paymentsApiClient = paymentsApiClient;
            _networkDeviceManager = networkDeviceManager;
            _clienveldeNixsContext = clienveldeNixsContext;

            _notSendPaymentsLimit = 10;
            _paymentSender = new PaymentSender(_mediator, mapper, logger);
            _pnSender = new PaymentNotificationSender(_mediator, mapper, logger);
            // The encashment sender gets this same PaymentSender instance so it can push unsent
            // payments before it reports a cassette closed.
            _encashmentSender = new EncashmentSender(_mediator, mapper, logger, _paymentSender);
            _cassetteSender = new CassetteSender(_mediator, mapper, logger);

            _notSentItemsCounter = new List<INotSentItemsCounter>
            {
                _paymentSender, // обязательно раньше, чем _encashmentSender
                _pnSender,
                _encashmentSender,
                _cassetteSender
            };
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Инициализация модуля...");

            // The task is not awaited, so StartAsync returns as soon as the loop reaches its first
            // Task.Delay, and the loop goes on in the background.
            _senderTask = PaymentsSenderTask(_cancellationTokenSource.Token);

            _logger.LogInformation("Инициализация модуля выполнена");
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Деинициализация модуля...");

            // Cancelling wakes the loop from Task.Delay. The loop's catch logs the resulting
            // cancellation exception, and then the while condition ends the loop. Wait then blocks
            // until the loop task completes or the host's token fires.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();

            _senderTask.Wait(cancellationToken);

            _logger.LogInformation("Деинициализация модуля выполнена");
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Counts unsent payments once and makes exactly that many ProcessPayment attempts with no
        /// close-date filter. All attempts share one local failure list, so a payment that failed
        /// is passed over by later attempts. Only the last attempt's result is returned: 1 if that
        /// attempt hit a StatusCodeException, otherwise 0. Handle logs it when it is positive.
        /// </summary>
        public async Task<int> DeliverUndeliveredPayments(CancellationToken token = default)
        {
            int nototSenveldeNixsCount = await _paymentSender.GetNotSentItemsCount(token); // платежки

            if (nototSenveldeNixsCount == 0)
                return 0;
            List<long> failedSendPayments = new List<long>();
            int lastProcRes = 0;
            while (nototSenveldeNixsCount > 0)
            {
                nototSenveldeNixsCount--;
                lastProcRes = await ProcessPayment(_paymentsApiClient, failedSendPayments, _paymentSender, _ => true,
                    item => item.Id, token);
            }
            
            return lastProcRes;
        }
        
        public async Task<Unit> Handle(DeliverUndeliveredPayments request, CancellationToken cancellationToken)
        {
            _logger.LogInformation("Відправляємо невідправлені платежі на сервер.");
            var paymentDeliveryErrors = await DeliverUndeliveredPayments(cancellationToken);
            if (paymentDeliveryErrors > 0)
                _logger.LogInformation($"Не вдалося відправити {paymentDeliveryErrors} платежів на сервер.");
            return Unit.Value;
        }

        private async Task PaymentsSenderTask(CancellationToken cancellationToken)
        {
            var nextConnect = DateTime.Now;
            var nextClosePayments = DateTime.Now;
            var failedSendPayments = new List<long>();
            var failedSendNotifications = new List<long>();
            var failedSendEncashments = new List<long>();
            var failedSendCassettes = new List<long>();

            // Starts false, so the first connected pass with fewer than _notSendPaymentsLimit
            // unsent payments publishes EnableReceivePayments.
            var receivePaymentsEnabled = false;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);

                    if (!_networkDeviceManager.IsConnected)
                        continue;

                    var nototSenveldeNixsCount = await _paymentSender.GetNotSentItemsCount(cancellationToken); // платежки

                    // The flag makes each notification fire only when the count crosses the limit.
                    // With the limit of 10, reaching 10 unsent payments while intake is enabled
                    // disables it once, and falling to 9 while it is disabled enables it once.
                    // Counts that stay on one side publish nothing.
                    if (nototSenveldeNixsCount >= _notSendPaymentsLimit && receivePaymentsEnabled)
                    {
                        // Before disabling intake, polls once a second until IsBusy is false.
                        while (IsBusy)
                            await Task.Delay(1000, cancellationToken);

                        await _mediator.Publish(new DisableReceivePayments(NotificationModuleType.PaymentModule), cancellationToken);
                        receivePaymentsEnabled = false;
                    }
                    else if (nototSenveldeNixsCount < _notSendPaymentsLimit && !receivePaymentsEnabled)
                    {
                        await _mediator.Publish(new EnableReceivePayments(NotificationModuleType.PaymentModule), cancellationToken);
                        receivePaymentsEnabled = true;
                    }

                    // Closing is tried only while IsBusy is false and the client payments context
                    // is in its default state. The next closing time is set before the request is
                    // sent, so a CloseAllPayments that throws is not tried again until the
                    // following interval.
                    if (!IsBusy && _clienveldeNixsContext.IsDefaultState && nextClosePayments <= DateTime.Now)
                    {
                        nextClosePayments = DateTime.Now.AddMinutes(PaymentClosingInterval);
                        await _mediator.Send(
                            new CloseAllPayments(DateTime.Now.AddMinutes(PaymentClosingInterval
                                .ToNegative())),
                            cancellationToken);
                    }

                    // Upload gate. When the upload time is due but every counter reports zero, the
                    // next check moves one minute ahead. When it is not yet due, the pass ends.
                    // Only a due time with pending items reaches the senders.
                    if (nextConnect <= DateTime.Now &&
                        !await _notSentItemsCounter.AnyAsync(async c =>
                        {
                            var notSent = await c.GetNotSentItemsCount(cancellationToken);
                            return notSent > 0;
                        }))
                    {
                        nextConnect = DateTime.Now.AddMinutes(1);
                        continue;
                    }

                    if (nextConnect > DateTime.Now)
                        continue;

                    // With no errors, the next item of each kind goes out one pass later. Payments
                    // are held back until they closed more than a minute ago. For example, a
                    // payment closed 30 seconds ago is fetched, recorded in the failure list and
                    // skipped, and it comes back once that list is cleared.
                    var paymentsRes = await ProcessPayment(_paymentsApiClient, failedSendPayments, _paymentSender,
                        payment => payment.CloseDate < DateTime.Now.AddMinutes(-1),
                        item => item.Id, cancellationToken);

                    var notificationsRes = await ProcessPayment(_paymentsApiClient, failedSendNotifications, _pnSender,
                        _ => true, item => item.PayId, cancellationToken);

                    var cassetteSetRes = await ProcessPayment(_paymentsApiClient, failedSendEncashments, _encashmentSender,
                        _ => true, cassette => cassette.Id, cancellationToken);

                    var cassetteOpenRes =
                        await ProcessPayment(_paymentsApiClient, failedSendCassettes, _cassetteSender,
                            _ => true, cassette => cassette.Id, cancellationToken);

                    // Only StatusCodeException results are counted here, and any of them moves the
                    // next upload five minutes out. Other exceptions reach the catch below, which
                    // backs off the same way.
                    var proccesedCount = paymentsRes + notificationsRes + cassetteSetRes + cassetteOpenRes;
                    if (proccesedCount > 0)
                        nextConnect = DateTime.Now.AddMinutes(5);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, e.Message);
                    nextConnect = DateTime.Now.AddMinutes(5);
                }
            }
        }
        
        /// <summary>
        /// Fetches the next item, skipping the ids in failedSend. When nothing is found but ids are
        /// being skipped, it clears the list and fetches again, so skipped items get another turn.
        /// The id is added before the filter and the send and removed only after a successful send,
        /// so a filtered, refused or throwing item is passed over by the next call. Returns 1 only
        /// for StatusCodeException. Other exceptions propagate, and every other path returns 0.
        /// </summary>
        private async Task<int> ProcessPayment<TId, TItem>(IPaymentsApiClient client, List<TId> failedSend,
            ISender<TId, TItem> sender, Func<TItem, bool> filter, Func<TItem, TId> getIdFn,
            CancellationToken cancellationToken)
        {
            try
            {
                var item = await sender.GetItemToSend(failedSend, cancellationToken);
                if (item is null && failedSend.Any())
                {
                    failedSend.Clear();
                    item = await sender.GetItemToSend(failedSend, cancellationToken);
                }

                if (item == null)
                    return 0;

                failedSend.Add(getIdFn(item));

                if (!filter(item))
                    return 0;

                var success = await sender.SendItem(item, client, cancellationToken);

                if (success)
                    failedSend.Remove(getIdFn(item));
            }
            catch (StatusCodeException statusCodeException)
            {
                _logger.LogError(statusCodeException, statusCodeException.Message);
                return 1;
            }

            return 0;
        }
    }
}
