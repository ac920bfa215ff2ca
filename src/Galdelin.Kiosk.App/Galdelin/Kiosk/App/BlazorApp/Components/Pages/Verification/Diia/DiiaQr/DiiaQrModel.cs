/*
 * Empty model type for the e-ID QR popup, adding nothing to BaseDiiaModel.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.ModelParameters.ModelParametersBase;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQr;

public class DiiaQrModel : BaseDiiaModel
{
    public DiiaQrModel()
    {
    }
}
