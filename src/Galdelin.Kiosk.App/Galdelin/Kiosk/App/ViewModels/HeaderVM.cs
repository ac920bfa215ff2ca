/*
 * Handles the two header buttons by navigating to the service menu or to the payment-status input
 * page.
 */
using Galdelin.Kiosk.Controls;

namespace Galdelin.Kiosk.App.ViewModels;

public class HeaderVM : ReactiveVM
{
    private readonly IRouterContext _router;

    public HeaderVM(IRouterContext router)
    {
        _router = router;
    }

    public void OnServiceMenuEnterClick()
    {
        _router.Navigate("/service-menu");
    }

    public void OnPaymentStatusClick()
    {
        _router.Navigate("/payment-status/payment-input");
    }
}
