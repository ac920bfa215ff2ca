/*
 * Model of the popup where the customer picks which document to share through Diia.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.ModelParameters.ModelParametersBase;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Diia.SelectDiiaSharingDocumentType;

public class SelectDiiaSharingDocumentTypeModel : BaseDiiaModel
{
}
