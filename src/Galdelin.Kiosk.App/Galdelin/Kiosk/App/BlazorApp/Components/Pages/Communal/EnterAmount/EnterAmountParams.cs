/*
 * Extends the base communal page parameters with the flag that the page exposes as AllowNullInput.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.Base.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.EnterAmount
{
    public class EnterAmountParams : BaseCommunalPageParams
    {
        public bool AllowNullInput { get; set; }
    }
}
