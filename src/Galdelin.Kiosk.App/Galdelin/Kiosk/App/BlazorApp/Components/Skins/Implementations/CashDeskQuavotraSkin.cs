/*
 * Cash-desk skin: besides its CSS class, it marks itself as working offline and as a cash desk,
 * and sends both start pages to CashDesk routes instead of the base defaults.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations
{
    public class CashDeskQuavotraSkin : SkinBase
    {
        public override string Name => "CashDeskQuavotra";

        protected override string SkinCssClass => "cash-desk-quavotra-skin";
        
        public override bool WorksOffline => true;

        public override bool IsCashDesk => true;
        
        public override string StartPage => "CashDesk/Services";

        public override string UiStartPage => "CashDesk/UIStart";
    }
}
