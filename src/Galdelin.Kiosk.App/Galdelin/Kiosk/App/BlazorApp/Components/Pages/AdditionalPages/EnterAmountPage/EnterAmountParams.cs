/*
 * Carries per-call options for the amount page: whether an empty amount may pass, and which
 * payment to edit.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Controls.Context.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.AdditionalPages.EnterAmountPage
{
    public class EnterAmountParams : PageParams
    {
        public bool AllowNullInput { get; set; } = false;
        public IClienveldeNix ClienveldeNix { get; set; } = null!;
    }
}
