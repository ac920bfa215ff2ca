/*
 * Model of the two-step Diia popup: documents are shared on the first step and signed on the
 * second; the popup sets IsFirstStep when it opens.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.ModelParameters.ModelParametersBase;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.DiiaQrInTwoStep;

public class DiiaQrInTwoStepModel : BaseDiiaModel
{
    public bool IsFirstStep { get; set; }
}
