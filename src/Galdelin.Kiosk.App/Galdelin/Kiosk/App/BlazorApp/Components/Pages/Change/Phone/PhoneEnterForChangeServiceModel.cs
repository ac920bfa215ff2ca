/*
 * Model for the phone-entry popup; its Next button writes the typed number onto ClienveldeNix and
 * registers the change service, doing nothing when ClienveldeNix is null.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Change.Phone;

public class PhoneEnterForChangeServiceModel : BasePopupModel
{
    public IClienveldeNix ClienveldeNix { get; set; }
}
