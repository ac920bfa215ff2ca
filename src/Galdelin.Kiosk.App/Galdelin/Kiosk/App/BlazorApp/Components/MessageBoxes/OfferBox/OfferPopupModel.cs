/*
 * Popup model for OfferPopup, adding nothing beyond BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OfferBox
{
    public class OfferPopupModel : BasePopupModel
    {
        public OfferPopupModel()
        {

        }
    }
}
