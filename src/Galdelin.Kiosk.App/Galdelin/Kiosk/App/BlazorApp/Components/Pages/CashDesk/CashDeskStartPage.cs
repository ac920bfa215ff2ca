using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.CashDesk;

[Layout(typeof(ServicePageLayout)), Route("/CashDesk/Start")]
public partial class CashDeskStartPage : PageBase
{
}
