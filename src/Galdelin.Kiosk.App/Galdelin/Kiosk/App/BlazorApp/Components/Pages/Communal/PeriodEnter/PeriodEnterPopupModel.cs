/*
 * Popup model carrying the optional communal info whose billing period the popup edits.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Communal;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Communal.PeriodEnter
{
    public class PeriodEnterPopupModel : BasePopupModel
    {
        public CommunalInfo? CommunalInfo { get; set; }
    }
}
