/*
 * Model holding the advert to show and whether tapping it can trigger its action, which is allowed
 * by default.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Advertisement;

public class AdvertisementPopupModel : BasePopupModel
{
    public AdData Ad { get; init; }
    public bool IsActionEnabled { get; init; } = true;
}
