/*
 * Runs server requests for this page through the requisites validator. Each request waits on a
 * semaphore until InvokedValidationFinished reports that it is done, then reads the result from
 * the client payment's variables. Before each request, the entered property values are written
 * into those variables, tagged either as API values or as API payment values. A response saved in
 * the global variables lets Initialize rebuild the fields and move on without asking the server
 * again. The verification and date-of-birth failure paths save that response before another screen
 * takes over. Service-list variables drive a numeric keyboard for choosing sub-services.
 */
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;
using Garvifen.BusinessObjects.GenericPageProperties.Properties;
using Garvifen.BusinessObjects.GenericPageProperties.Responses;
using Garvifen.BusinessObjects.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

public class ServiceGenericPageViewModel : GenericPageBase<ValidationResponseData>
{
    /// <summary>
    /// Set only in SendGetFieldsRequestAsync, after a successful fields request that did not force
    /// the default validation page.
    /// </summary>
    private ValidationResponseData _lastResponce;
    protected readonly global::Interfaces.Languages.ILanguageContext LanguageContext;
    /// <summary>
    /// Starts at zero with a maximum of one, so each WaitAsync blocks until one Release from
    /// InvokedValidationFinished lets exactly one waiting request go on.
    /// </summary>
    private readonly SemaphoreSlim _validationFinishedEvent = new(0, 1);

    public ServiceGenericPageViewModel(ILogger<ServiceGenericPageViewModel> logger, IMapper mapper, IPaymentsApiClient paymentsApiClient, IAppUIManager uIManager, IClienveldeNixsContext clienveldeNixsContext, IServiceDictionary serviceDictionary, IRequisitesValidator requisitesValidator, global::Interfaces.Languages.ILanguageContext languageContext)
    : base(logger, mapper, paymentsApiClient, uIManager, clienveldeNixsContext, serviceDictionary, requisitesValidator)
    {
        LanguageContext = languageContext;
    }

    /// <summary>
    /// A saved "LastValidationResponseData" means the page is being re-entered after verification
    /// or date-of-birth entry. It is removed before OnNext runs, so a later visit fetches fresh
    /// fields through base.Initialize.
    /// </summary>
    public override async Task Initialize()
    {
        var lastResponce = ClienveldeNixsContext.GlobalVariables.ValueFor<ValidationResponseData>("LastValidationResponseData");

        if (lastResponce != null)
        {
            await CreateInputFields(lastResponce);
            ClienveldeNixsContext.GlobalVariables.RemoveVariable("LastValidationResponseData");
            await OnNext();
        }
        else
        {
            await base.Initialize();
        }
    }

    /// <summary>
    /// Keeps the last fields response in the global variables, for Initialize to rebuild the page
    /// from when the client comes back from verification or date-of-birth entry.
    /// </summary>
    private void SetLastValidationResponseData() =>
        ClienveldeNixsContext.GlobalVariables.SetValue("LastValidationResponseData", _lastResponce);

    /// <summary>
    /// True only for request types listed in ValidationRequestTypes.Types, so the caller can tell
    /// which completions belong to this page.
    /// </summary>
    public bool IsInvoker(string requestType)
    {
        return ValidationRequestTypes.Types.Contains(requestType);
    }
    /// <summary>
    /// The failure flag is stored before Release, so the request that wakes up already sees whether
    /// validation failed.
    /// </summary>
    public async Task InvokedValidationFinished(string requestType, bool validationFailed = false)
    {
        _validationFailed = validationFailed;
        if (_validationFinishedEvent.CurrentCount == 0)
        {
            _validationFinishedEvent.Release();
        }

        // When failure comes with "verification_required", the current response is saved for
        // Initialize to resume from. A one-shot action that logs and then removes itself is left
        // for the verification flow.
        if (validationFailed && ClienveldeNix.Variables.HasVariable("verification_required"))
        {
            SetLastValidationResponseData();
            ClienveldeNixsContext.GlobalVariables.SetValue("AfterVerifictionValidateAction", new Action(() =>
            {
                Logger.LogInformation("Завершено верифікацію з GenericPage.");
                ClienveldeNixsContext.GlobalVariables.RemoveVariable("AfterVerifictionValidateAction");
            }));
        }

        // For either date-of-birth variable, the response is saved the same way, and the action
        // left behind navigates back to this page once the date has been entered.
        if (validationFailed && (ClienveldeNix.Variables.HasVariable("date_of_birth_enter_required") || ClienveldeNix.Variables.HasVariable("date_of_birth_recipient_enter_required")))
        {
            SetLastValidationResponseData();
            ClienveldeNixsContext.GlobalVariables.SetValue("AfterDateOfBirthEnterAction", new Action(() =>
            {
                UIManager.NavigateBack();
            }));
        }
    }

    protected override bool IsPageRefreshNeeded(ValidationResponseData responseData)
    {
        // True only when "generic_refresh_page" is present and converts to true. It is then reset
        // to "false", so the same response triggers one refresh: with "true", the first call
        // returns true and a second call returns false.
        bool resfreshPage = responseData.Variables.HasVariable("generic_refresh_page") && responseData.Variables.GetValueFor<string>("generic_refresh_page").ToBoolean();

        if (resfreshPage)
        {
            responseData.Variables.Update("generic_refresh_page", "false");
        }

        return resfreshPage;
    }
    protected override bool IsHideHeaderNeeded(ValidationResponseData responseData)
    {
        // Same present-and-true test on "hide_header", but the value is not reset, so every call
        // on this response gives the same answer.
        bool generic_refresh_page = responseData.Variables.HasVariable("hide_header") && responseData.Variables.GetValueFor<string>("hide_header").ToBoolean();
        return generic_refresh_page;
    }

    protected override void PrepareServiceList(ValidationResponseData responseData)
    {
        base.PrepareServiceList(responseData);

        var vars = responseData.Variables;

        // "service_list" holds GenericServiceItems as JSON. A non-empty item list is stored, bound
        // and marked with is_service_list_logic "1". An empty or null list clears both and removes
        // the flag. A JSON error is only logged and leaves the earlier list in place.
        if (vars.TryGetStringValue("service_list", out var serviceListStr))
        {
            try
            {
                var loadedServiceItems = JsonConvert.DeserializeObject<GenericServiceItems>(serviceListStr);

                if (loadedServiceItems?.Items?.Any() == true)
                {
                    GenericServiceItems = loadedServiceItems;
                    ServiceItems = new BindingList<GenericServiceItem>(loadedServiceItems.Items);
                    ClienveldeNix.Update("is_service_list_logic", "1");
                }
                else
                {
                    GenericServiceItems = null;
                    ClienveldeNix.Update("is_service_list_logic", null);
                    ServiceItems.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Помилка при обробці ServiceList. {ex.Message}");
            }

        }
        else
        {
            ServiceItems.Clear();
            GenericServiceItems = null;
        }
        // Only the presence of "is_dynamic_service_list" is checked; its value is not read.
        IsDynamicServiceList = vars.TryGetVariableValue<string>("is_dynamic_service_list", out var isDynamicServiceList);
    }
    protected override async Task<ValidationResponseData> SendGetFieldsRequestAsync()
    {
        // Shows the validation screen and waits up to 40 seconds. A timeout returns null, and so
        // does a forced handoff to the default validation page, so no fields are built in either
        // case.
        _validationFinishedEvent.Wait(0);
        RequisitesValidator.BeginValidate(new ValidationParam("generic_retrieve_properties") { ShowValidationScreen = true });
        var isValidationFinishedSucessfully = await _validationFinishedEvent.WaitAsync(TimeSpan.FromSeconds(40));
        if (isValidationFinishedSucessfully)
        {
            var responceMapped = Mapper.Map<ValidationResponseData>(ClienveldeNix.Variables);

            if (responceMapped?.Variables?.HasVariable("force_use_def_validation_page") == true)
            {
                UIManager.LoadValidationPage(false, false);
                return null;
            }

            _lastResponce = responceMapped;
            return responceMapped;
        }
        return null;
    }
    protected override async Task<RetrieveLiveValuesResponse> SendGetLiveFieldsRequestAsync(ICollection<Property> properties, string key, string filter)
    {
        // Sends the current property values along with the list key and filter, then reads the
        // JSON under "generic_live_values". Returns null on timeout, and the result can also be
        // null when that variable is missing.
        SetProps(properties);

        ClienveldeNix.Update("generic_list_key", key, VariableType.ApiValue);
        ClienveldeNix.Update("generic_list_filter", filter, VariableType.ApiValue);
        _validationFinishedEvent.Wait(0);
        RequisitesValidator.BeginValidate(new ValidationParam("generic_retrieve_live_values") { ShowValidationScreen = true });
        var isValidationFinishedSucessfully = await _validationFinishedEvent.WaitAsync(TimeSpan.FromSeconds(40));
        if (isValidationFinishedSucessfully is false)
        {
            return null;
        }

        var response = ClienveldeNix.Variables.JsonValueFor<RetrieveLiveValuesResponse>("generic_live_values");

        return response;
    }

    private void SetProps(IEnumerable<Property> properties)
    {
        // "validate_and_payment_keys" can add keys to the fixed
        // ValidationDataKey.ValidateAndPaymentTypeKeys. When it is missing, the list is empty and
        // only the fixed keys count.
        var validateAndPaymentParamTypesStr = ClienveldeNix.GetValueFor<string>("validate_and_payment_keys");
        var validateAndPaymentParamTypes = validateAndPaymentParamTypesStr?.GetList() ?? [];

        foreach (var property in properties)
        {
            var type = GetVariableType(property.Key, validateAndPaymentParamTypes);
            ClienveldeNix.Update(property.Key, property.SerializeValue(), type);
        }
    }
    /// <summary>
    /// Keys in either list are sent as ApiPaymentValue and all others as ApiValue.
    /// </summary>
    private VariableType GetVariableType(string key, List<string> validateAndPaymentParamTypes)
    {
        if (ValidationDataKey.ValidateAndPaymentTypeKeys.Contains(key) || validateAndPaymentParamTypes.Contains(key))
        {
            return VariableType.ApiPaymentValue;
        }
        else
        {
            return VariableType.ApiValue;
        }
    }
    protected override async Task<ValidationResponseData> ValidateFieldsAsync(IEnumerable<Property> properties)
    {
        // With order inputs present, the fixed price is the sum of their totals, with null counted
        // as zero: totals of 150 and null give 150. The price is set before the properties are
        // written and validation starts.
        var orderInputs = Inputs.OfType<OrdersInput>().ToList();
        if (orderInputs.Any())
        {
            ClienveldeNix.SetFixedPrice(orderInputs.Sum(x => x.TotalSumToPay ?? 0m));
        }

        SetProps(properties);

        _validationFinishedEvent.Wait(0);
        RequisitesValidator.BeginValidate(new ValidationParam("generic_properties_validation") { ShowValidationScreen = true });
        var isValidationFinishedSucessfully = await _validationFinishedEvent.WaitAsync(TimeSpan.FromSeconds(40));
        if (isValidationFinishedSucessfully)
        {
            return Mapper.Map<ValidationResponseData>(ClienveldeNix.Variables);
        }
        return null;
    }
    /// <summary>
    /// A response carrying a Ticket leaves navigation to other code. Otherwise the page either
    /// hands off to the default validation page or marks the payment valid and moves on to the
    /// summary or payment step.
    /// </summary>
    protected override void LoadNextPage(ValidationResponseData validationResponse)
    {
        if (validationResponse.Variables.HasVariable(ValidationDataKey.Ticket) is false)
        {
            if (validationResponse.Variables.HasVariable("force_use_def_validation_page"))
            {
                UIManager.LoadValidationPage(false, false);
                return;
            }
            ClienveldeNix.IsValid = true;
            UIManager.LoadSummaryOrReceivePaymentPage();
        }
    }
    /// <summary>
    /// Takes over keyboard display only for numeric inputs while a dynamic service list is active,
    /// passing the service items and OnGenericServiceSelected. Returning true tells the caller not
    /// to show its own keyboard.
    /// </summary>
    public async Task<bool> OverrideShowInputAsync(Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base.BaseInput input)
    {
        if (input == null)
        {
            return false;
        }
        if (IsDynamicServiceList && input?.KeyboardType == KeyboardType.Numeric)
        {
            await UIManager.ShowKeyboard(input, null, null, null, null, null, null, OnGenericServiceSelected, GenericServiceItems);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Expects GenericServiceItems to be set, as PrepareServiceList leaves it after a non-empty
    /// list. Builds a virtual numeric text box from the item settings, falling back to masks of up
    /// to 12 digits when they are missing.
    /// </summary>
    public async Task OnLoadAddGenericServiceClick()
    {
        var mTextBox = new ExtTextBox()
        {
            IsVirtualComponent = true,
            MaxChars = GenericServiceItems.MaxChars ?? 12,
            ProcessMask = GenericServiceItems.ProcessMask ?? @"^\d{0,12}$",
            CompleteMask = GenericServiceItems.CompleteMask ?? @"^\d{1,12}$",
            FullMask = GenericServiceItems.FullMask ?? @"^\d{12}$",
            LabelText = LanguageContext.Translate(GenericServiceItems.InputLabelUid ?? 2983),
            Tag = LanguageContext.Translate(GenericServiceItems.InputTagUid ?? 2982),
            KeyboardType = KeyboardType.Numeric
        };
        // Uses the same keyboard call and selection callback as OverrideShowInputAsync.
        await UIManager.ShowKeyboard(mTextBox, null, null, null, null, null, null, OnGenericServiceSelected, GenericServiceItems);
    }
}
