/*
 * Builds view models for verification methods and makes sure their media exists locally.
 * GetVerificationMethodModelAsync copies a method's fields and loads its content by MultimediaId
 * from the repository, leaving Content null when there is no id. CheckMultimediaAsync looks up
 * each method's content and, on the first missing item, sends a single MediatR download request on
 * a background task without waiting for it.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.Services.Interfaces;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using MediatR;
using Garvifen.BusinessObjects.Verification;

namespace Galdelin.Kiosk.App.BlazorApp.Services.Implementations
{
    public class VerificationMethodModelFactory(ContentRepository contentRepository, IMediator mediator) : IVerificationMethodModelFactory
    {
        private readonly IMediator _mediator = mediator;
        private readonly ContentRepository _contentRepository = contentRepository;
        public async Task<VerificationMethodModel> GetVerificationMethodModelAsync(VerificationMethod method, CancellationToken token = default)
        {
            // Content stays null both when the method has no MultimediaId and when the repository
            // has nothing for that id.
            var verificationMethodModel = new VerificationMethodModel()
            {
                TextHeader = method.TextHeader,
                VerificationTypeId = method.VerificationTypeId,
                Content = method.MultimediaId.HasValue ? await _contentRepository.GetByIdAsync(method.MultimediaId.Value, token) : null,
                VerificationMethodName = method.VerificationMethodName,
                VerificationDocumentTypesHeaderPopup = method.VerificationDocumentTypesHeaderPopup,
                AvaliableVerificationDocumentTypes = method.AvaliableVerificationDocumentTypes
            };
            return verificationMethodModel;
        }

        public async Task CheckMultimediaAsync(ICollection<VerificationMethod> methods)
        {
            // Methods without a MultimediaId need no media and are skipped.
            IEnumerable<VerificationMethod> identificationMethods = methods.Where(m => m.MultimediaId != null);
            foreach (var identificationMethod in identificationMethods)
            {
                Content content = await _contentRepository.GetByIdAsync(identificationMethod.MultimediaId.Value, CancellationToken.None);
                if (content == null)
                {
                    await DownloadMultimedia();
                    // One missing item is enough to start a download, so the loop stops and
                    // requests it at most once per call.
                    break;
                }
            }
        }

        private Task DownloadMultimedia()
        {
            // The send runs on a discarded task and the method returns a completed task at once,
            // so CheckMultimediaAsync never waits for the download and never sees its errors.
            Task.Run(() =>
            {
                return _mediator.Send(new DownloadMultimedia(new()));
            });
            return Task.CompletedTask;
        }
    }
}
