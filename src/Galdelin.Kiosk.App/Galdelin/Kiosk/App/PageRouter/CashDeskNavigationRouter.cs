/*
 * Router for cash-desk payment: moving forward always navigates straight to the Receive/CashDesk
 * page without consulting the pre-validator, while going back uses the base behaviour.
 */
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.PageRouter
{
    public class CashDeskNavigationRouter : BaseRouter, IPaymentMethodNavigationRouter
    {
        public CashDeskNavigationRouter(IClienveldeNixsContext clienveldeNixsContext, 
            IRouterContext router, IPageRouterPreValidator pageRouterPreValidator)
            : base (clienveldeNixsContext, router, pageRouterPreValidator) { }

        public async Task LoadNextPageAsync(string currentPage, CancellationToken token = default)
        {
            Router.Navigate("Receive/CashDesk");
        }
    }
}
