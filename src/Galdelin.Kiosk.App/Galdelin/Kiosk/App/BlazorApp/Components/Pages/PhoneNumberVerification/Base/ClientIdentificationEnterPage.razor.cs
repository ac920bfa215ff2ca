/*
 * Decides what the phone number verification pages do when a validation finishes. On a successful
 * result with client_confirmed set to "1", it records the confirmation. It then starts a
 * ValidateAccount request through ValidateService, unless a full-name confirmation is needed or
 * do_not_validate_after_client_confirmed is present. Any other result closes the dialog and goes
 * to the base handler.
 */
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Validation;
using Garvifen.BusinessObjects.Payments;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PhoneNumberVerification.Base;

public class ClientIdentificationEnterPage : ClientIdentificationPage
{
    /// <inheritdoc/>
    public override string PageArea => "PhoneNumberVerification";

    /// <inheritdoc />
    public override async Task<bool> ValidationFinished(ValidationEventArgs args)
    {
        // The ValidateAccount request that ValidateService starts closes the dialog here and goes
        // to the base handler, without starting another validation.
        if(args.ValidationParameters.RequestType == "ValidateAccount")
        {
            CloseDialogWindow(args);
            return await base.ValidationFinished(args);
        }
        if (args.ValidateResult && ClienveldeNix.GetValueFor<string>("client_confirmed") == "1")
        {
            var doNotValidateAfterClientConfirmed = ClienveldeNix.HasVariable("do_not_validate_after_client_confirmed");
            Logger.LogInformation($"Клієнт пройшов ідентифікацію фінаносовго номеру телефону, " +
                (doNotValidateAfterClientConfirmed ? $"не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу..."));
            ClienveldeNixsContext.FillClientConfirmation();

            if (await PagePreValidator.CheckIfNeedConfirmFullName())
                return false;

            if (!doNotValidateAfterClientConfirmed)
            {
                ValidateService();
            }
            return true;
        }

        CloseDialogWindow(args);
        return await base.ValidationFinished(args);
    }
    protected void ValidateService()
    {
        RequisitesValidator.BeginValidate(new ValidationParam()
        {
            CurrentLanguage = LanguageContext.Culture.Name,
            RequestType = "ValidateAccount",
            DoNotCloseValidationScreen = true
        });
    }

    /// <summary>
    /// Empty hook that the code entry pages override to react when the input reports completion.
    /// </summary>
    protected virtual Task OnInputComplete()
    {
        return Task.CompletedTask;
    }
}
