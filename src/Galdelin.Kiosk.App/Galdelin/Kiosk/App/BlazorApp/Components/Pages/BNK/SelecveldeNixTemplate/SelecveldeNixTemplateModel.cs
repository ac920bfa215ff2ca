/*
 * Popup model that holds the payment templates found for an entry, plus a DisplayDetails string,
 * on top of BasePopupModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.BNK.SelecveldeNixTemplate;

public class SelecveldeNixTemplateModel : BasePopupModel
{
    public PaymentTemplateInfo PaymentTemplates { get; set; }
    public string DisplayDetails { get; set; }
}
