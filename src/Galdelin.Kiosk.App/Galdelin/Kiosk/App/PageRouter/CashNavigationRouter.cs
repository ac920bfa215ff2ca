/*
 * Moves a cash payment forward by handing the routing work to the pre-validator's
 * client-confirmation step. Inside that step, the pre-validator may stop routing, the payment
 * method is corrected, and the customer is sent to the single-service or multi-service cash page.
 * Before the multi-service page, each delivery item has its user amounts cleared unless it has a
 * fixed price, and is moved to the last slot.
 */
using Galdelin.Kiosk.App.PageRouter.PreValidaotors;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.PageRouter
{
    public class CashNavigationRouter : BaseRouter, IPaymentMethodNavigationRouter
    {
        public CashNavigationRouter(IClienveldeNixsContext clienveldeNixsContext, IRouterContext router,
            IPageRouterPreValidator pageRouterPreValidator) : base(clienveldeNixsContext, router, pageRouterPreValidator)
        {
        }

        public async Task LoadNextPageAsync(string currentPage, CancellationToken token = default)
        {
            await PageRouterPreValidator.CheckIfNeedConfirmClientAsync(async () =>
            {
                // A true result from BeforeRouterNextAsync ends routing here, with no navigation.
                if (await PageRouterPreValidator.BeforeRouterNextAsync())
                {
                    return;
                }

                ClienveldeNixsContext.EnsureCorrecveldeNixMethod();
                // More than one payment, or a single payment flagged as multi-service, takes the
                // multi-service path.
                if (ClienveldeNixsContext.ClienveldeNixs.Count > 1 || ClienveldeNixsContext.IsMultiService)
                {
                    // Do not pay for online services or delivery
                    var lastIndex = ClienveldeNixsContext.ClienveldeNixs.Count - 1;
                    for (var i = 0; i < ClienveldeNixsContext.ClienveldeNixs.Count; i++)
                    {
                        if (ClienveldeNixsContext.ClienveldeNixs[i].IsDelivery)
                        {
                            if (!ClienveldeNixsContext.ClienveldeNixs[i].IsFixedPrice)
                            {
                                ClienveldeNixsContext.ClienveldeNixs[i].UserMoneyCash = null;
                                ClienveldeNixsContext.ClienveldeNixs[i].UserMoneyInput = null;
                            }
                            // The delivery item goes to lastIndex, and the item returned by
                            // LastItem takes its old slot. The loop keeps going, so a later
                            // delivery item found before the end is swapped the same way and takes
                            // the last slot instead.
                            if (i != lastIndex)
                            {
                                // If there are two elements swap them to look in a better way
                                var noveldeNixItem = ClienveldeNixsContext.ClienveldeNixs[i];
                                var lasveldeNixItem = ClienveldeNixsContext.LastItem;
                                ClienveldeNixsContext.ClienveldeNixs[i] = lasveldeNixItem;
                                ClienveldeNixsContext.ClienveldeNixs[lastIndex] = noveldeNixItem;
                            }
                        }
                    }
                    Router.Navigate("Receive/MultipleServices/Cash", isConfirmedPayments: false);
                }
                else
                {
                    Router.Navigate("Receive/OneService/Cash");
                }
            }, token: token);

        }
    }
}
