/*
 * Shared base for the payment-method routers: it keeps the router context, the client payments
 * context and the pre-validator given to the constructor. It exposes the payments context's
 * current item as ClienveldeNix, and by default goes back a page by asking the router context to
 * navigate back.
 */
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.PageRouter
{
    public class BaseRouter
    {
        protected IRouterContext Router { get; init; }
        protected IClienveldeNixsContext ClienveldeNixsContext { get; init; }
        protected IPageRouterPreValidator PageRouterPreValidator { get; init; }
        protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;
        public BaseRouter(IClienveldeNixsContext clienveldeNixsContext, IRouterContext router, IPageRouterPreValidator pageRouterPreValidator)
        {
            ClienveldeNixsContext = clienveldeNixsContext;
            Router = router;
            PageRouterPreValidator = pageRouterPreValidator;
        }

        public virtual Task LoadPrevPageAsync(string currentPage, CancellationToken token = default)
        {
            Router.NavigateBack(true);
            return Task.CompletedTask;
        }
    }
}
