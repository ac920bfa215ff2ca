using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CombinatedCreditCard
{
    [Layout(typeof(ServicePageLayout))]
    [Route("/CombinatedCreditCard/CreditCard")]
    public partial class CreditCard
    {
    }
}
