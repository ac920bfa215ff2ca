/*
 * Base class for change selection popups. It collects the injected services for input, mapping,
 * service lookup, cash acceptance and payment creation. On timeout it returns the inserted bill
 * before the base timeout handling runs. Its payment helpers ask the payment factory for a payment
 * by service id, optionally passing in an earlier payment, then mark the payment valid and refresh
 * its state before returning it.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Processing;
using Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Base
{

    public class BaseSelectionPopup<TModel> : PopupBase<TModel> where TModel : BasePopupModel
    {
        [Inject]
        public IInputMediator InputMediator { get; set; } = null!;

        protected override bool NeedSyncContext { get; } = true;

        [Inject]
        public IDBServices DBServices { get; set; } = null!;

        [Inject]
        public IMapper Mapper { get; set; } = null!;

        [Inject]
        public IInputFactory InputFactory { get; set; } = null!;

        [Inject]
        public IServiceDictionary ServiceDictionary { get; set; } = null!;

        [Inject]
        public IPaymentsReceiver PaymentsReceiver { get; set; } = null!;

        [Inject]
        public IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;

        [Inject]
        public IClienveldeNixFactory PaymentFactory { get; set; } = null!;

        public override Task OnTimeout()
        {
            Logger.LogInformation("Вихід по таймауту. Повернення банкноти.");

            // The bill is returned first, and only then does the base timeout logic run.
            PaymentsReceiver.Validator.ReturnBill();
            return base.OnTimeout();
        }

        /// <summary>
        /// Overload that uses only the service's Id.
        /// </summary>
        protected Task<IClienveldeNix> CreatePayment(Service service, CancellationToken token = default)
        {
            return CreatePayment(service.Id, token);
        }

        protected async Task<IClienveldeNix> CreatePayment(int id, CancellationToken token = default)
        {
            // The factory result's Ok value is used directly as the payment.
            var payment = (await PaymentFactory.CreateAsync(id, token)).Ok;
            payment.IsValid = true;

            // Every payment from these helpers is marked valid and has its state refreshed before
            // it is returned.
            await payment.RefreshState();
            return payment;
        }

        protected async Task<IClienveldeNix> CreateNewPayment(Service service, IClienveldeNix? oldPayment, CancellationToken token = default)
        {
            // The earlier payment is passed to the factory as its last argument;
            // FindConformingService passes the current NewPayment here.
            var payment = (await PaymentFactory.CreateAsync(service.Id, token, oldPayment)).Ok;
            payment.IsValid = true;

            await payment.RefreshState();
            return payment;
        }
    }
}
