/*
 * Shared base for the full-name confirmation pages: it places them in the FullNameConfirm page
 * area, lists the flags that call for extra data-entry pages, and handles failed and completed
 * validations. On a failure it shows the validation message if one is set. Otherwise it may
 * register EnterDateOfBirth as the action to run after date-of-birth entry, and that action runs
 * the full-name validation again. A completed ValidateAccount on a confirmed name moves on to the
 * next payment page and drops the verification areas from page history.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Layout;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.PageRouter;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.FullNameConfirm.Base;

public class ConfirmPageBase : PageBase
{
    /// <summary>
    /// Used both as the area of these pages and as the area skipped when looking up the page to
    /// move on from after account validation.
    /// </summary>
    public override string PageArea => "FullNameConfirm";
    [Inject] public IInputMediator InputMediator { get; set; }

    [Inject] public IPaymentMethodNavigationRouter PaymentMethodNavigationRouter { get; set; }

    /// <summary>
    /// True when any one of the four variables is present.
    /// </summary>
    protected bool HasRequiredPages =>
        ClienveldeNix.HasVariable("verification_required") ||
        ClienveldeNix.HasVariable("date_of_birth_enter_required") ||
        ClienveldeNix.HasVariable("date_of_birth_recipient_enter_required") ||
        ClienveldeNix.HasVariable("payer_inn_enter_required");

    public override async Task<bool> ValidationFailed(ValidationEventArgs args)
    {
        if (ClienveldeNix.HasNotNullVariable("validate_message"))
        {
            // Показати повідомлення валідації
            var validateMessage = ClienveldeNix.PopValueFor<string>("validate_message");
            UIManager.ShowInfoMessageBoxWithTryTranslate(validateMessage);
            return true;
        }

        if (HasRequiredPages)
        {
            // Stores the delegate itself rather than running it, so whatever reads
            // AfterDateOfBirthEnterAction later can resume with EnterDateOfBirth.
            ClienveldeNixsContext.GlobalVariables.SetValue("AfterDateOfBirthEnterAction", new Func<Task>(EnterDateOfBirth));
        }

        return await base.ValidationFailed(args);
    }

    public override async Task<bool> ValidationComplete(ValidationEventArgs args)
    {
        return await ValidationCompleteInternal(args);
    }

    protected virtual async Task<bool> ValidationCompleteInternal(ValidationEventArgs args)
    {
        // A confirmed validate_client_full_name result returns true with no navigation here.
        if (args.ValidationParameters.RequestType == "validate_client_full_name" && ClienveldeNix.GetValueFor<string>("full_name_comfirmed") == "1")
            return true;

        if (args.ValidationParameters.RequestType == "ValidateAccount"
            && ClienveldeNix.GetValueFor<string>("full_name_comfirmed") == "1")
        {
            // The next page is chosen from the most recent history entry outside FullNameConfirm,
            // and only after that are the verification areas removed from history.
            await PaymentMethodNavigationRouter.LoadNextPageAsync(this.Router.GetLastPageHistoryWithSkipAreas(PageArea));
            this.Router.RemovePageHistoryAreas(Areas.VerificationsAreas);
            return true;
        }

        // Any other request type, or an unconfirmed name, returns false.
        return false;
    }

    protected virtual async Task EnterDateOfBirth()
    {
        this.UIManager.ShowValidationWindow();
        Logger.LogInformation("Клієнт ввів дату народження платника (" + ClienveldeNix.GetValueFor<string>("date_of_birth") + ").");
        // After going back, the same validate_client_full_name request that the Next button sends
        // goes out again, now with date_of_birth set in ClienveldeNix.
        this.UIManager.NavigateBack(false);

        this.RequisitesValidator.BeginValidate(new("validate_client_full_name") { DoNotCloseValidationScreen = true });
    }
}
