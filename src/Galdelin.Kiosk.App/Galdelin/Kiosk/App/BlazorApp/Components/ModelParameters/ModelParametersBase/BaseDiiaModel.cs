/*
 * Popup model shared by the Diia QR popups (DiiaBase): the verification method the customer chose
 * and whether an expired QR code may be refreshed in place. Without a refresh, the popup closes
 * when the QR code's time is up.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.ModelParameters.ModelParametersBase;

public class BaseDiiaModel : BasePopupModel
{
    public VerificationMethodModel VerificationMethodModel { get; set; }

    public bool UseRefreshQr { get; set; } = true;
}
