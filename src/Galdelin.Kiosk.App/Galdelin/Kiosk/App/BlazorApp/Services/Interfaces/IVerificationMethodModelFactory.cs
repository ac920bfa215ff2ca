/*
 * Builds a VerificationMethodModel from one VerificationMethod asynchronously, and checks
 * multimedia for a whole collection of methods.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;

public interface IVerificationMethodModelFactory
{
    Task CheckMultimediaAsync(ICollection<VerificationMethod> methods);
    Task<VerificationMethodModel> GetVerificationMethodModelAsync(
        VerificationMethod method,
        CancellationToken token = default);
}
