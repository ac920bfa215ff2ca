/*
 * Lets a customer type a payment number, fetches that payment's status from the payments API and
 * routes to a success or an error sub-page, from which the payment's receipt can be printed. The
 * digit input is attached to the shared keyboard context when the page is created and detached
 * when it is disposed. The last payment found is kept in _payment, and both the print button's
 * state and the print handler read it, so a successful lookup has to happen before printing can do
 * anything. ErrorMessage and IsPrintCheckButtonActive are set before each navigation, so the
 * target page shows the values for this lookup.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.States;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Inputs;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.UI.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;
using Garvifen.BusinessObjects.Payments;
using System.Reactive;

namespace Galdelin.Kiosk.App.ViewModels.Pages.Common
{
    [PublicAPI]
    public class PaymentStatusVM : ReactiveVM
    {
        private readonly IKeyboardContext _keyboardContext;
        private readonly IPaymentsApiClient _paymentsApiClient;
        private readonly IRouterContext _routerContext;
        private readonly IPaymentsReceiver _paymentsReceiver;
        private readonly ILogger<PaymentStatusVM> _logger;

        /// <summary>
        /// Set only by a successful lookup and never cleared, so after a failed lookup it still
        /// holds the previous payment while the print button is turned off.
        /// </summary>
        private Payment? _payment = null;

        public IUserInput PaymentId { get; }
        public ReactiveProperty<string> ErrorMessage { get; } = new();
        public ReactiveProperty<bool> IsPrintCheckButtonActive { get; } = new();

        public PaymentStatusVM(IKeyboardContext keyboardContext, IInputFactory inputFactory, IPaymentsApiClient paymentsApiClient, IRouterContext routerContext, IPaymentsReceiver paymentsReceiver, ILogger<PaymentStatusVM> logger)
        {
            _keyboardContext = keyboardContext;
            _paymentsApiClient = paymentsApiClient;
            _routerContext = routerContext;
            _paymentsReceiver = paymentsReceiver;
            _logger = logger;
            // Every pattern passed is \d+ and the length is capped at 16, so the content holds
            // only digits and always fits in a long once parsed.
            PaymentId = inputFactory.Regex(@"\d+", @"\d+", @"\d+", maxLength: 16);
        }

        public override Task OnCreatedAsync()
        {
            _keyboardContext.Attach(PaymentId);
            return base.OnCreatedAsync();
        }

        public override void Dispose()
        {
            _keyboardContext.Detach();
            base.Dispose();
        }

        public void OnBackButtonClick()
        {
            _routerContext.Navigate("/payment-status/payment-input");
        }

        private void ShowErrorPage(string errorMessage)
        {
            IsPrintCheckButtonActive.OnNext(false);
            ErrorMessage.OnNext(errorMessage);
            _routerContext.Navigate("/payment-status/payment-error");
        }

        private void ShowSuccessPage()
        {
            // The button is enabled only when the payment carries non-empty receipt text, so a
            // null payment or an empty Receipt both leave it off.
            var isCheckButtonActive = !string.IsNullOrEmpty(_payment?.Receipt);
            IsPrintCheckButtonActive.OnNext(isCheckButtonActive);
            ErrorMessage.OnNext(string.Empty);
            _routerContext.Navigate("/payment-status/payment-success");
        }

        public async Task OnPrintCheckButtonClick()
        {
            // The button is turned off for the whole print so repeated taps cannot queue more
            // prints. The finally block turns it back on even when printing throws, and the
            // exception still reaches the caller.
            IsPrintCheckButtonActive.OnNext(false);

            try
            {
                if (!string.IsNullOrEmpty(_payment?.Receipt))
                {
                    await _paymentsReceiver.PrintChecksAsync(
                        [_payment.Receipt], ModelDisposedToken);
                }
            }
            finally
            {
                IsPrintCheckButtonActive.OnNext(true);
            }
        }

        public async Task OnFindPaymentButtonClick()
        {
            // An empty field fails to parse and goes to the error page. Content "000123" parses to
            // 123.
            if (!long.TryParse(PaymentId.Content, out long Id))
            {
                ShowErrorPage("Введено некоректний номер платежу");
                return;
            }

            try
            {
                var data = await _paymentsApiClient.GeveldeNixStatusAsync(Id, ModelDisposedToken);

                // A null response and a response without a Payment are handled the same way, as a
                // payment that is pending or does not exist.
                if (data?.Payment == null)
                {
                    ShowErrorPage("Платіж в обробці або не існує");
                    return;
                }

                _payment = data.Payment;
                ShowSuccessPage();
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation when the model is disposed during the call,
                // is logged and shown as a generic status error.
                _logger.LogError(ex, ex.Message);
                ShowErrorPage("Помилка отримання статусу платежу");
            }
        }
    }
}
