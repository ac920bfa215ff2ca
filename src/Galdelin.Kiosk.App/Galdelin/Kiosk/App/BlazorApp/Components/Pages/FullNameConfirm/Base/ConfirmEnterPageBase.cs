/*
 * Gives the full-name pages two behaviours: a single-line header while a page that sets
 * HideServiceNameInHeader is shown, undone on Dispose, and the routing after a validation
 * finishes. When the name is confirmed, ValidationFinished tries in turn a page named by
 * validation variables, the additional-information pages and the recipient full-name check. Only
 * if none of them opens does it start account validation through ValidateService. This method does
 * nothing for ValidateAccount results; ValidationCompleteInternal in ConfirmPageBase is where they
 * are acted on.
 */
using Galdelin.Kiosk.CommonExtentions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;

public class ConfirmEnterPageBase : ConfirmPageBase
{
    /// <summary>
    /// When true this page switches the header to its single-line form while shown.
    /// </summary>
    protected virtual bool HideServiceNameInHeader => false;

    protected override void OverrideComponentParams()
    {
        // The check avoids raising OnNeedChanges when the header is already single-line.
        if (HideServiceNameInHeader && !this.ComponentParams.UseSingleLineHeader)
        {
            this.ComponentParams.UseSingleLineHeader = true;
            this.ComponentParams.OnNeedChanges();
        }

        base.OverrideComponentParams();
    }

    public override void Dispose()
    {
        if (HideServiceNameInHeader)
        {
            // Restore the default header for other pages.
            if (this.ComponentParams?.UseSingleLineHeader ?? false)
            {
                this.ComponentParams.UseSingleLineHeader = false;
                this.ComponentParams.OnNeedChanges();
            }
        }

        base.Dispose();
    }

    public override async Task<bool> ValidationFinished(ValidationEventArgs args)
    {
        if (args.ValidationParameters.RequestType == "ValidateAccount")
        {
            return false;
        }

        if (args.ValidateResult &&
            ClienveldeNix.GetValueFor<string>("full_name_comfirmed") == "1")
        {
            var doNotValidateAfterClientConfirmed = this.ClienveldeNix.HasVariable("do_not_validate_after_client_confirmed");
            Logger.LogInformation("Клієнт пройшов ідентифікацію ПІБ, " + (doNotValidateAfterClientConfirmed ? "не йдемо на валідацію по ознаці DoNotValidateAfterClientConfirmed." : "йдeмо на валідацію сервісу..."));

            // Done before any page is opened, so it happens on every confirmed result, including
            // those that end on another page.
            ClienveldeNixsContext.FillClientFullname();


            // The operators bind as A || (B && C): the additional-information page is tried only
            // when no page came from validation variables and a required flag is set, and opening
            // either page ends the method with false.
            if (await UIManager.LoadPageFromValidationVariables(this.ClienveldeNix)
                || HasRequiredPages
                    && await this.LoadAdditionalInformationEntryPage())
            {
                return false;
            }

            if (await PagePreValidator.CheckIfNeedConfirmRecipientFullName())
            {
                return false;
            }

            if (!doNotValidateAfterClientConfirmed)
            {
                this.ValidateService();
            }

            // Returns true both when account validation was started and when
            // do_not_validate_after_client_confirmed skipped it.
            return true;
        }

        if (await UIManager.LoadPageFromValidationVariables(this.ClienveldeNix)
            || HasRequiredPages
                && await this.LoadAdditionalInformationEntryPage())
        {
            return false;
        }

        // The dialog is closed only on this unconfirmed path, after neither page check opened
        // anything.
        CloseDialogWindow(args);

        return await base.ValidationFinished(args);
    }

    protected void ValidateService()
    {
        // The request name ValidateAccount is what ValidationFinished returns early on and what
        // ValidationCompleteInternal navigates on.
        this.RequisitesValidator.BeginValidate(new()
        {
            CurrentLanguage = this.LanguageContext.Culture.Name,
            RequestType = "ValidateAccount",
            DoNotCloseValidationScreen = true
        });
    }
}
