/*
 * Drives one verification step of a payment on the generic-page base. InitVerification records
 * which verification and method the page serves, and the overridden request methods call the
 * payments API with that id and any selected document type. After a successful validation,
 * LoadNextPage chooses what follows: a QR popup (after swapping in a new verification id), a
 * background limits check that reopens the saved initial page, or the complete-verification path.
 * Completing applies limits, revalidates services whose maximum was overridden and applies a
 * pending pay sum. It then returns to the initial page or the payment-receive page. Shared state
 * lives in ClienveldeNix variables and GlobalVariables such as "verification_id" and
 * "Verification.InitialPage".
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.Verification.Data;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Utilities;
using Galdelin.Kiosk.Utilities.Common.DI;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.UI;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties.Responses;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

/// <summary>
/// Every API call here keys on _verificationId and _verificationTypeId, so InitVerification has to
/// run before the base page fetches or validates fields; until then both are 0.
/// </summary>
public class VerificationGenericPageService(
    ILogger<VerificationGenericPageService> logger,
    IMapper mapper,
    IPaymentsApiClient paymentsApiClient,
    IAppUIManager uIManager,
    IClienveldeNixsContext clienveldeNixsContext,
    IServiceDictionary serviceDictionary,
    IRequisitesValidator requisitesValidator)
    : GenericPageBase<VerificationResponseData>(
        logger, mapper, paymentsApiClient, uIManager, clienveldeNixsContext, serviceDictionary, requisitesValidator
    )
{
    private long _verificationId;
    private int _verificationTypeId;
    private string _verificationMethodName;
    /// <summary>
    /// Kept only to be handed unchanged to whichever QR popup LoadNextPage opens.
    /// </summary>
    private VerificationMethodModel _methodModel;

    public override string VerificationMethodName => _verificationMethodName;

    public async Task InitVerification(VerificationMethodModel method)
    {
        // The id is read only here, so when LoadNextPage later stores a new "verification_id",
        // this instance keeps sending the old one until InitVerification runs again.
        _verificationId = (long)ClienveldeNix.Get("verification_id");
        _verificationTypeId = method.VerificationTypeId;
        _verificationMethodName = method.VerificationMethodName;
        _methodModel = method;
    }

    protected override bool IsHideHeaderNeeded(VerificationResponseData responseData) =>
        responseData?.HideHeader == true;

    protected override bool IsPageRefreshNeeded(VerificationResponseData responseData) =>
        responseData?.RefreshPage == true;

    protected override void LoadNextPage(VerificationResponseData validationResponse)
    {
        // The verified name is stored both on the verification info and as the "ClientName" global
        // before any branching, so it is set even when a popup or a failed limits check follows.
        ClienveldeNixsContext.VerificationInfo.ClientName = validationResponse.VerifiedClientFullName;

        ClienveldeNixsContext.GlobalVariables.SetValue(
            "ClientName",
            validationResponse.VerifiedClientFullName);


        // Branching needs a next method that differs from the page's current one, except
        // DiiaQrInTwoStep, which may name itself and still reopen its popup; a next page outside
        // VerificationQrPages falls through to the limits and completion paths below.
        if (!string.IsNullOrEmpty(validationResponse.LoadNextVerificationPage) &&
            (VerificationMethodName != validationResponse.LoadNextVerificationPage ||
             validationResponse.LoadNextVerificationPage == ValidationDataKey.VerificationMethodName.DiiaQrInTwoStep))
        {
            if (
                ValidationDataKey.VerificationMethodName.VerificationQrPages.Contains(validationResponse.LoadNextVerificationPage))
            {
                // Every case does the same swap when the server sends NewVerificationId: the
                // current id is kept as "verification_id_first" and the new one replaces
                // "verification_id". Without a new id, the popup opens with the current id left in
                // place.
                switch (validationResponse.LoadNextVerificationPage)
                {
                    case ValidationDataKey.VerificationMethodName.DiiaQr:
                        if (validationResponse.NewVerificationId.HasValue)
                        {
                            ClienveldeNix.Update(
                                "verification_id_first", ClienveldeNix.Get("verification_id"));
                            ClienveldeNix.Update(
                                "verification_id", validationResponse.NewVerificationId.Value);
                        }

                        UIManager.ShowDiiaQrPopup(_methodModel);
                        break;

                    case ValidationDataKey.VerificationMethodName.DiiaQrSign:
                        if (validationResponse.NewVerificationId.HasValue)
                        {
                            ClienveldeNix.Update(
                                "verification_id_first", ClienveldeNix.Get("verification_id"));
                            ClienveldeNix.Update(
                                "verification_id", validationResponse.NewVerificationId.Value);
                        }

                        UIManager.ShowDiiaQrSignPopup(_methodModel);
                        break;
                    
                    case ValidationDataKey.VerificationMethodName.DiiaQrInTwoStep:
                        if (validationResponse.NewVerificationId.HasValue)
                        {
                            ClienveldeNix.Update(
                                "verification_id_first", ClienveldeNix.Get("verification_id"));
                            ClienveldeNix.Update(
                                "verification_id", validationResponse.NewVerificationId.Value);
                        }
                        
                        UIManager.ShowDiiaQrInTwoStepPopup(_methodModel);
                        break;
                }

                // Returning here skips the limits check and completion; a page listed in
                // VerificationQrPages but without a case above also returns here without opening
                // anything.
                return;
            }
        }

        // When "NeedLoadValidationPage" holds "True" (the text of true.ToString()), limits are
        // fetched on a background task and this method returns at once without waiting for it.
        if (ClienveldeNix.HasVariable("NeedLoadValidationPage", true.ToString()))
        {
            Task.Run(
                async () =>
                {
                    UIManager.ShowWaitWindow();

                    var verificationProcess = DependencyManager.Resolve<IVerificationProcess>();

                    var response = await verificationProcess.GetLimitsAsync(ClienveldeNixsContext.ClienveldeNixs);

                    // HandleSetVerificationLimits reduces the limits response to pass or fail; on
                    // pass the verification is marked passed before any page is chosen.
                    var limitsPassed = verificationProcess.HandleSetVerificationLimits(response);

                    var valInitialPage = ClienveldeNix.GetValueFor<string>("Verification.InitialPage");
                    if (limitsPassed)
                    {
                        verificationProcess.Passed();

                        var verSuccessPageOverride =
                            ClienveldeNix.GetValueFor<string>("Verification.SuccessPageOverride");
                        // With "need_validate_after_verificaton" set, pageToOpen is built from the
                        // success override and the initial page; validation restarts as the page's
                        // success action, or immediately with the flag cleared when there is no
                        // page to open.
                        if (ClienveldeNix.HasVariable("need_validate_after_verificaton"))
                        {
                            var pageToOpen = verSuccessPageOverride.ForceDefaultIfNullOrEmpty(valInitialPage);

                            var onSuccessActions = async () =>
                            {
                                ClienveldeNix.Remove("need_validate_after_verificaton");
                                RequisitesValidator.BeginValidate();
                                await Task.CompletedTask;
                            };
                            if (!string.IsNullOrEmpty(pageToOpen))
                            {
                                UIManager.LoadPage(pageToOpen, reloadPage: true, pushCurrentToHistory: false,
                                    needCloseDialogWindow: false, actionAfterLoad: onSuccessActions);
                            }
                            else
                            {
                                await onSuccessActions();
                            }
                        }
                        else if (!string.IsNullOrEmpty(verSuccessPageOverride))
                        {
                            UIManager.LoadPage(verSuccessPageOverride, reloadPage: true, pushCurrentToHistory: false);
                        }
                        else
                        {
                            UIManager.LoadValidationPage(true, true);
                        }
                    }
                    else
                    {
                        // On failure the customer goes back to the initial page, and message 2191
                        // is shown.
                        UIManager.LoadPage(valInitialPage, reloadPage: true, pushCurrentToHistory: false);

                        UIManager.ShowInfoMessageBox(2191, 10);
                    }

                    // finalyzation
                    ClienveldeNix.Remove("NeedLoadValidationPage");
                    // Both flags are cleared on either outcome, after the page values were already
                    // read, so the next LoadNextPage goes straight to StartCompleteVerification
                    // unless the flag is set again.
                    ClienveldeNix.Remove("Verification.InitialPage");
                });

            return;
        }

        // The wait window goes up first because StartCompleteVerification may open further windows
        // or message boxes on top of it.
        UIManager.ShowWaitWindow();
        StartCompleteVerification();
    }

    /// <summary>
    /// Fetches the form for the current verification id and type, adding the selected document type
    /// if one was stored; on an API error, HandleError reports it and null is returned instead of
    /// mapped data.
    /// </summary>
    protected override async Task<VerificationResponseData> SendGetFieldsRequestAsync()
    {
        var pResult = await PaymentsApiClient.GetFieldsToFillAsync(_verificationId, _verificationTypeId,
            GetVerificationFields());
        if (pResult.Error)
        {
            return HandleError<VerificationResponseData>(pResult);
        }

        return Mapper.Map<KioskApiResult<VerificationFieldsToFillResponse>, VerificationResponseData>(pResult);
    }

    /// <summary>
    /// Live values are requested with the verification id only; neither the type id nor the
    /// document type is sent.
    /// </summary>
    protected override async Task<RetrieveLiveValuesResponse> SendGetLiveFieldsRequestAsync(
        ICollection<Property> properties, string key, string filter)
    {
        var result =
            await PaymentsApiClient.VerificationLiveFieldsAsync(_verificationId, properties, key, filter);
        if (result.Error)
        {
            return HandleError<RetrieveLiveValuesResponse>(result);
        }

        return Mapper.Map<KioskApiResult<VerificationLiveFieldsResponse>, RetrieveLiveValuesResponse>(result);
    }

    /// <summary>
    /// Sends the entered properties for server-side validation with the same id and document type
    /// as the field fetch; a failed call yields null after a message box.
    /// </summary>
    protected override async Task<VerificationResponseData> ValidateFieldsAsync(IEnumerable<Property> properties)
    {
        var pResult = await PaymentsApiClient.VerificationValidateFieldsAsync(_verificationId, properties,
            GetVerificationFields());
        if (pResult.Error)
        {
            return HandleError<VerificationResponseData>(pResult);
        }

        return Mapper.Map<KioskApiResult<VerificationValidateFieldsResponse>, VerificationResponseData>(pResult);
    }

    /// <summary>
    /// Sets SelectedVerificationDocTypeId only when "selected_verification_doc_type_id" reads as an
    /// int; otherwise the fields object is sent with its defaults.
    /// </summary>
    private VerificationFields GetVerificationFields()
    {
        var fields = new VerificationFields();

        if (ClienveldeNix.TryGetVariable<int>("selected_verification_doc_type_id", out var docType))
        {
            fields.SelectedVerificationDocTypeId = docType;
        }

        return fields;
    }

    /// <summary>
    /// Logs the message and raw response, then shows the API's error message box. It drops the chosen document type so
    /// the next request is sent without it, and always returns null.
    /// </summary>
    private T HandleError<T>(KioskApiResult response)
        where T : class
    {
        Logger.LogError(response.ErrorInfo.Message);
        Logger.LogError(response.ErrorInfo.RawResponse);
        if (new[] {ApiStatusCode.ValidationFailed, ApiStatusCode.BusinessLogicInterrupted}.Contains(response.ErrorInfo
                .StatusCode))
        {
            UIManager.ShowInfoMessageBox(response.ErrorInfo.GetApiErrorMessageUid());
        }
        else
        {
            UIManager.ShowInfoMessageBox(response.ErrorInfo.GetApiErrorMessageUid());
        }

        ClienveldeNix.Remove("selected_verification_doc_type_id");
        return null;
    }

    /// <summary>
    /// Either reports an existing-payment verification with message 2449 on a background task, or
    /// fetches limits inside a loading window and completes the verification whether or not they
    /// pass.
    /// </summary>
    private void StartCompleteVerification()
    {
        var verificationProcess = DependencyManager.Resolve<IVerificationProcess>();

        if (verificationProcess.VerificationForAnExistingPayment)
        {
            UIManager.ShowValidationWindow();

            Task.Run(() =>
            {
                var uid = ClienveldeNix.GetValueFor<string>("paymentID");

                UIManager.ShowInfoMessageBox(2449);
            });

            return;
        }

        WrapToLoadingWindow(async () =>
        {
            var response = await verificationProcess.GetLimitsAsync(ClienveldeNixsContext.ClienveldeNixs);

            return response;
        }, async response =>
        {
            bool result = verificationProcess.HandleSetVerificationLimits(response);

            if (result)
            {
                // DontValidateAfterComplete is assigned only when limits pass, and it narrows
                // which services RevalidateServicesWithGatewayPayMax revisits; on failure it keeps
                // whatever value it had before.
                verificationProcess.DontValidateAfterComplete =
                    response is { Data.DontValidateAfterComplete: true };

                verificationProcess.Passed();

                await CompleteVerification(verificationProcess);
            }
            else
            {
                // Failed limits still complete, so the customer is sent on from the verification
                // page before message 2191 is shown.
                await CompleteVerification(verificationProcess);

                UIManager.ShowInfoMessageBox(2191);
            }
        });
    }

    /// <summary>
    /// Services are revalidated and their min and max refreshed before SetPaySum checks the pending
    /// amount, so the check uses the updated limits.
    /// </summary>
    private async Task CompleteVerification(IVerificationProcess verificationProcess)
    {
        // Existing-payment verifications are fully handled by StartCompleteVerification, so
        // nothing is completed here.
        if (verificationProcess.VerificationForAnExistingPayment) return;
        await RevalidateServicesWithGatewayPayMax(verificationProcess);

        // The pay sum is applied before a page is chosen, but its limit message is shown only
        // after the page load has been requested.
        var hasSetPaySumError = !SetPaySum(out var paySum);

        // A payment that already has a date, or a paused payment, sends the customer to the
        // payment-receive page instead of the initial page.
        if (ClienveldeNixsContext.ClienveldeNixs.Any(r => r.PaymentDate.HasValue) ||
            ClienveldeNixsContext.IsPaymentPaused)
        {
            await UIManager.LoadPaymentReceivePageAsync();
        }
        else
        {
            // так задумано для того шоб після першої автоматичної верифікації виконати запит на валідацію.
            var onSuccessActions =
                ClienveldeNix.GetValueFor<string>("verification_required_used") == "1"
                    ? ClienveldeNixsContext.GlobalVariables.ValueFor<Func<Task>>("AfterVerifictionValidateAction") ?? (
                        async () =>
                        {
                            UIManager.ShowValidationWindow();
                            RequisitesValidator.BeginValidate();
                        })
                    : null;

            // When onSuccessActions is null, the page loads with needClose true; otherwise the
            // window stays for the action, which is either the stored
            // "AfterVerifictionValidateAction" global or opening the validation window and
            // starting validation.
            var valInitialPage = ClienveldeNix.GetValueFor<string>("Verification.InitialPage");

            UIManager.LoadPage(valInitialPage, reloadPage: true, needCloseDialogWindow: onSuccessActions == null,
                actionAfterLoad: onSuccessActions);
        }

        if (hasSetPaySumError)
        {
            UIManager.ShowMessageBoxLimitExceeded(paySum);
        }
    }

    /// <summary>
    /// Returns false only when a pending "PaySumToSetAfterVerification" exists and the service
    /// rejects it; no pending amount counts as success. On success, the amount and
    /// "verification_required" are removed so a later call sets nothing. On rejection they stay,
    /// and paySum carries the amount for the limit message.
    /// </summary>
    private bool SetPaySum(out decimal? paySum)
    {
        var globalVariables = ClienveldeNixsContext.GlobalVariables;
        var service = ClienveldeNix;
        if (globalVariables.TryGetValue<decimal>("PaySumToSetAfterVerification", out paySum))
        {
            if (service.CanSetUserMoneyInput(paySum, out _))
            {
                Logger.LogInformation("Встановлюємо суму оплати з коду paySum:{alen:C2}₴.", paySum);
                service.SetPaySum(paySum);
                globalVariables.RemoveVariable("PaySumToSetAfterVerification");
                globalVariables.RemoveVariable("verification_required");
            }
            else
            {
                Logger.LogInformation(
                    "Неможливо втановити суму оплати сервісу. paySum:{alen:C2}₴, servMin:{servMin:C2}₴, servMax:{servMax:C2}₴.",
                    paySum, service.PayMin, service.PayMax);

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes every service when DontValidateAfterComplete is false. Otherwise it takes only
    /// services with a non-null "gateway_pay_max_override" that are not verified-validated and lack
    /// "dont_revalidate_on_verification"; because &amp;&amp; binds tighter than ||, all three apply
    /// together.
    /// </summary>
    private async Task RevalidateServicesWithGatewayPayMax(IVerificationProcess verificationProcess)
    {
        var servicesToRevalidate = ClienveldeNixsContext.ClienveldeNixs
            .Where(s => !verificationProcess.DontValidateAfterComplete ||
                        s.HasNotNullVariable("gateway_pay_max_override") &&
                        !s.HasVerifiedValidation && !s.Variables.HasVariable("dont_revalidate_on_verification"))
            .ToList();
        if (!servicesToRevalidate.Any())
        {
            return;
        }

        UIManager.ShowValidationWindow();

        foreach (var service in servicesToRevalidate)
        {
            // Overrides are read after ValidateAsync, so any values it writes are the ones applied
            // below.
            await RequisitesValidator.ValidateAsync(service);

            var payMin = service.Variables.GetFirst("pay_min_override");
            // Max precedence runs pay_max_override, then gateway_pay_max_override, then
            // client_pay_max_balance. For example, with only the gateway value 2000 and balance
            // 1500 present, PayMax becomes 2000. Limits without a value leave the existing PayMin
            // or PayMax untouched.
            var payMax = service.Variables.GetFirst("pay_max_override")
                         ?? service.Variables.GetFirst("gateway_pay_max_override")
                         ?? service.Variables.GetFirst("client_pay_max_balance");

            if (payMin != null && payMin.HasValue)
            {
                service.ServiceData.PayMin = payMin.ToNullableDecimal();
            }

            if (payMax != null && payMax.HasValue)
            {
                service.ServiceData.PayMax = payMax.ToNullableDecimal();
            }
        }

        // The validation window is shown and closed only when at least one service was selected;
        // the early return skips both.
        UIManager.CloseDialogWindow(true);
    }
}
