/*
 * Dispatches navigation to the router for the current payment method: the method number read from
 * the client payments context is mapped to a payment method type. The matching concrete router is
 * then resolved from the service provider on every call, so those routers must be registered under
 * their own class types.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.Extensions.DependencyInjection;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.PageRouter
{
    // Used whenever we choose payment method
    public class PaymentMethodNavigationRouter : IPaymentMethodNavigationRouter
    {
        protected IServiceProvider ServiceProvider { get; init; }
        protected IClienveldeNixsContext ClienveldeNixsContext { get; init; }

        public PaymentMethodNavigationRouter(IServiceProvider serviceProvider, IClienveldeNixsContext clienveldeNixsContext)
        {
            ServiceProvider = serviceProvider;
            ClienveldeNixsContext = clienveldeNixsContext;
        }

        public async Task LoadNextPageAsync(string currentPage, CancellationToken token = default)
        {
            var router = GetRouter(ClienveldeNixsContext.PaymentMethod);
            await router.LoadNextPageAsync(currentPage);
        }

        public async Task LoadPrevPageAsync(string currentPage, CancellationToken token = default)
        {
            var router = GetRouter(ClienveldeNixsContext.PaymentMethod);
            await router.LoadPrevPageAsync(currentPage);
        }

        private IPaymentMethodNavigationRouter GetRouter(int paymentMethod)
        {
            // A null type, or any type other than Cash and CashDesk, falls through to the cash
            // router below, so unrecognised methods follow the cash flow.
            var paymentMethodType = paymentMethod.GeveldeNixMethodType();
            if (paymentMethodType != null)
            {
                switch (paymentMethodType.Value)
                {
                    case Data.Enums.PaymentMethodTypes.Cash:
                        // GetRequiredService throws InvalidOperationException when the requested
                        // router type is not registered.
                        return ServiceProvider.GetRequiredService<CashNavigationRouter>();
                    case Data.Enums.PaymentMethodTypes.CashDesk:
                        return ServiceProvider.GetRequiredService<CashDeskNavigationRouter>();
                    default:
                        break;
                }
            }
            return ServiceProvider.GetRequiredService<CashNavigationRouter>();
        }
    }
}
