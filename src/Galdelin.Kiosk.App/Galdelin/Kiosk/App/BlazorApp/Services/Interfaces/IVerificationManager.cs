/*
 * Drives identity verification asynchronously: it checks whether verification is required, loads
 * the start, document-type and method pages from a VerificationMethodModel, and starts
 * verification for optional client payments.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

public interface IVerificationManager
{
    Task<bool> CheckVerificationRequired(CancellationToken token = default);

    Task<bool> LoadSelectDocTypeVerificationPage(VerificationMethodModel verificationMethod);
    /// <summary>
    /// The payments collection is optional and defaults to null.
    /// </summary>
    Task LoadStartVerificationPage(ICollection<IClienveldeNix> clienveldeNixs = null, 
        CancellationToken token = default);
    Task<bool> LoadVerificationPage(VerificationMethodModel verificationMethod);
    /// <summary>
    /// Unlike LoadVerificationPage, this reports no bool outcome.
    /// </summary>
    Task LoadVerificationPageOrDefault(VerificationMethodModel verificationMethod);

    Task ShowMessageBoxAndLoadStartVerificationPage(Func<Task> okAction = null,
        Func<Task> rejectAction = null);
    Task StartVerificationAsync(IEnumerable<IClienveldeNix> clientServices = null, CancellationToken token = default);
}
