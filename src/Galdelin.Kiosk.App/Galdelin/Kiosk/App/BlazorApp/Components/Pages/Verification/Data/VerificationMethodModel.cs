/*
 * Display data for one verification method, built by the method model factory. A
 * VerificationTypeId of 0 makes ChooseMethodPopup show a message instead of loading a page.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;

public class VerificationMethodModel
{
    public int VerificationTypeId { get; set; }
    public Content Content { get; set; } = null!;
    public int TextHeader { get; set; }
    public string? VerificationMethodName { get; set; }
    public int? VerificationDocumentTypesHeaderPopup { get; set; }
    public IEnumerable<VerificationDocumentType>? AvaliableVerificationDocumentTypes { get; set; }
}
