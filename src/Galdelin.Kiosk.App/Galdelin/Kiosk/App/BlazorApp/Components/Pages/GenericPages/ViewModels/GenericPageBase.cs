/*
 * Builds a page of input fields for a payment service and drives it through a validate-and-advance
 * cycle with the server. Initialize loads field properties either from a JSON template in the
 * service dictionary or from SendGetFieldsRequestAsync. CreateInputFields then maps them to
 * BaseInput objects, pre-fills the phone number, starts a ten-second QR polling timer and opens a
 * select popup when a SelectInput is present. Each validation response either rebuilds the page,
 * shows a QR info message or hands off to LoadNextPage, and derived classes supply the requests
 * and these decisions through the abstract members. UI work goes through InvokeAsync, and the QR
 * timer is stopped before every rebuild, on back and on dispose.
 */
using System.ComponentModel;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using JetBrains.Annotations;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.RequisitesValidation;
using Galdelin.Kiosk.CommonExtentions;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.TimerHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Interfaces;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

public abstract partial class GenericPageBase<TResponseData> : INotifyPropertyChanged, IAsyncDisposable
    where TResponseData : IResponseData, new()
{
    /// <summary>
    /// Set by BindToComponent and cleared by DisposeAsync; while it is null, InvokeAsync dispatches
    /// through UIManager instead.
    /// </summary>
    private BaseComponent _component;
    private bool _inputCompleted;
    private bool _isAgreed;

    private bool _hideHeader;
    /// <summary>
    /// True when TrySetPhoneNumber filled the phone field during the latest CreateInputFields;
    /// while set, OnInputsOnListChanged does not auto-advance, so an auto-filled value alone never
    /// triggers OnNext.
    /// </summary>
    private bool _autoSetPerformed;
    private BindingList<BaseInput> _inputs;
    private BindingList<Garvifen.BusinessObjects.GenericPageProperties.GenericServiceItem> _serviceItems;
    private bool _isDynamicServiceList;
    /// <summary>
    /// At most one timer exists at a time: WatchQr creates it and StopQrTimer disposes and nulls
    /// it, and CreateInputFields calls StopQrTimer before starting a new one.
    /// </summary>
    private AsyncPeriodicTimer _qrTimer;

    protected GenericPageBase(ILogger logger,
        AutoMapper.IMapper mapper,
        IPaymentsApiClient paymentsApiClient,
        IAppUIManager uIManager,
        IClienveldeNixsContext clienveldeNixsContext,
        IServiceDictionary serviceDictionary,
        IRequisitesValidator requisitesValidator)
    {
        Logger = logger;
        Mapper = mapper;
        PaymentsApiClient = paymentsApiClient;
        UIManager = uIManager;
        ClienveldeNixsContext = clienveldeNixsContext;
        ServiceDictionary = serviceDictionary;
        RequisitesValidator = requisitesValidator;
        // Both lists start empty rather than null, so bindings and CreateInputFields can read them
        // before the first template arrives.
        Inputs = new BindingList<BaseInput>();
        ServiceItems = [];
    }

    protected ILogger Logger { get; init; }
    protected AutoMapper.IMapper Mapper { get; init; }
    protected IPaymentsApiClient PaymentsApiClient { get; init; }
    protected IAppUIManager UIManager { get; init; }
    protected IClienveldeNixsContext ClienveldeNixsContext { get; init; }
    protected IServiceDictionary ServiceDictionary { get; init; }
    protected IRequisitesValidator RequisitesValidator { get; init; }
    /// <summary>
    /// Read on every access, so it always reflects the CurrentItem the payments context holds at
    /// that moment.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;
    
    /// <summary>
    /// HasNextQrVerificationPage compares this with the next page name; with the default null, any
    /// non-empty page name counts as different.
    /// </summary>
    public virtual string VerificationMethodName => null;

    public Func<bool> ShowPreInfo { get; set; }

    /// <summary>
    /// Raises PropertyChanged only on a real change; recomputed from every input's IsComplete after
    /// each build and each list change.
    /// </summary>
    private bool InputCompleted
    {
        get => _inputCompleted;
        set
        {
            if (_inputCompleted == value)
            {
                return;
            }

            _inputCompleted = value;
            NotifyPropertyChanged(nameof(InputCompleted));
        }
    }

    /// <summary>
    /// CreateInputFields replaces this list as a whole. The setter only reports the swap of the
    /// instance, so edits inside the list arrive through ListChanged instead.
    /// </summary>
    public BindingList<BaseInput> Inputs
    {
        get => _inputs;
        private set
        {
            if (_inputs == value)
            {
                return;
            }

            _inputs = value;
            NotifyPropertyChanged(nameof(Inputs));
            InputsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public BindingList<Garvifen.BusinessObjects.GenericPageProperties.GenericServiceItem> ServiceItems
    {
        get => _serviceItems;
        set
        {
            if (_serviceItems == value)
            {
                return;
            }

            _serviceItems = value;
            NotifyPropertyChanged(nameof(ServiceItems));
            ServiceItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    

    public event EventHandler InputsChanged;
    public event EventHandler ServiceItemsChanged;


    public Garvifen.BusinessObjects.GenericPageProperties.GenericServiceItems GenericServiceItems { get; protected set; }

    /// <summary>
    /// When true, a lone SimpleInput gets the phone keyboard and the single-input auto-advance in
    /// OnInputsOnListChanged is disabled.
    /// </summary>
    public bool IsDynamicServiceList
    {
        get => _isDynamicServiceList;
        set
        {
            if (_isDynamicServiceList == value)
            {
                return;
            }

            _isDynamicServiceList = value;
            NotifyPropertyChanged(nameof(IsDynamicServiceList));
        }
    }

    /// <summary>
    /// The getter returns the stored value, so setting true makes HideHeader read true.
    /// </summary>
    public bool HideHeader
    {
        get => _hideHeader;
        protected set
        {
            _hideHeader = value;
            NotifyPropertyChanged(nameof(HideHeader));
        }
    }

    /// <summary>
    /// Starts loading the fields on the thread pool and returns at once, so callers cannot await
    /// the fields or observe failures from SendGetFieldsRequestInner.
    /// </summary>
    public virtual async Task Initialize()
    {
        _ = Task.Run(SendGetFieldsRequestInner);
    }


    /// <summary>
    /// Safe to call repeatedly, because the field is nulled after disposal and later calls find
    /// nothing to stop.
    /// </summary>
    private async Task StopQrTimer()
    {
        if (_qrTimer != null)
        {
            await _qrTimer.DisposeAsync();
            _qrTimer = null;
        }
    }


    public virtual async Task OnBack()
    {
        await StopQrTimer();
        UIManager.ReturnFromService();
    }

    /// <summary>
    /// Runs the PrepareServiceList hook first, so anything it sets, such as IsDynamicServiceList,
    /// is already in place when the inputs are mapped.
    /// </summary>
    public async Task CreateInputFields(TResponseData responseData)
    {
        PrepareServiceList(responseData);
        await CreateInputFields(responseData.Properties, IsHideHeaderNeeded(responseData));
    }

    public Task BindToComponent(BaseComponent component)
    {
        _component = component;
        return Task.CompletedTask;
    }

    protected virtual void PrepareServiceList(TResponseData responseData) { }

    protected virtual void CloseDialogWindow() =>
        UIManager.CloseValidationWindow();

    protected virtual void ShowWaitWindow() =>
        UIManager.ShowWaitWindow(2260);

    protected async Task CreateInputFields(IEnumerable<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties, bool hideHeader = false)
    {
        // Reset before the phone lookup so a flag left from the previous page cannot block
        // auto-advance on this one.
        _autoSetPerformed = false;

        await StopQrTimer();

        var serializedProperties = properties;
        
        if (Inputs != null)
        {
            // Detaches the handler from the outgoing list so edits to the old inputs no longer run
            // auto-advance logic.
            Inputs.ListChanged -= OnInputsOnListChanged;
        }

        HideHeader = hideHeader;

        var inputs = Mapper.Map<IEnumerable<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property>, List<BaseInput>>(serializedProperties);

        _autoSetPerformed = TrySetPhoneNumber(inputs);

        // Example: a dynamic service list whose template yields one SimpleInput switches that
        // field to the phone keyboard. Two inputs, or a non-simple input, are left unchanged.
        if (inputs.Count == 1 && IsDynamicServiceList)
        {
            if (inputs.FirstOrDefault() is SimpleInput simpleInput)
            {
                simpleInput.KeyboardType = Garvifen.BusinessObjects.Enums.KeyboardType.Phone;
            }
        }

        Inputs = new BindingList<BaseInput>(inputs);
        // Subscribed only after the list is assigned, so building and pre-filling the inputs never
        // fires OnInputsOnListChanged.
        Inputs.ListChanged += OnInputsOnListChanged;

        // Only the first QrProperty is polled; further QR properties get no timer.
        WatchQr(serializedProperties.FirstOrDefault(p => p is Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty) as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty);
        WatchKeyValues(Inputs.OfType<ILiveValue>());

        InputCompleted = Inputs.All(i => i.IsComplete);

        // Only the first SelectInput opens a popup. In that case the control update and the dialog
        // close in the other branch are skipped.
        var selectInput = Inputs.FirstOrDefault(i => i is SelectInput) as SelectInput;

        if (selectInput != null)
        {
            await ShowSelectItemPage(selectInput);
        }
        else
        {
            await OnPageControlsUpdatedAsync();
            CloseDialogWindow();
        }
        
        // _showPreInfo starts true, so the first build shows the pre-info and every later build
        // processes the QR info message instead.
        if(_showPreInfo)
        {
            ShowPreInfo?.Invoke();
            _showPreInfo = false;
        }
        else    
        {
            ProcessQrInfoMessage(serializedProperties.FirstOrDefault(p => p is Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty) as Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty);
        }
    }

    /// <summary>
    /// Shows the wait window and returns immediately; the request and the callback run on the
    /// thread pool. An error result shows the mapped API error message and skips the callback.
    /// Exceptions thrown while handling the result are logged and end in a generic message box.
    /// </summary>
    protected void WrapToLoadingWindow<TRes>(Func<Task<TRes>> longTermFunc, Func<TRes, Task> completeCallback)
        where TRes : Garvifen.BusinessObjects.KioskApi.KioskApiResult
    {
        UIManager.ShowWaitWindow(1512);
        
        Task.Run(async() =>
        {
            try
            {
                var result = await longTermFunc.InvokeNullable();

                if (result.Error)
                {
                    UIManager.ShowInfoMessageBox(KioskApiErrorHandler.GetApiErrorMessageUid(result.ErrorInfo));
                    return;
                }

                await completeCallback.InvokeNullable(result);
            }
            catch (Exception e)
            {
                // Server communication failures arrive wrapped in an AggregateException; their
                // description and raw response are logged instead of the plain message.
                if (HasServerCommunicationException(e, out Garvifen.BusinessObjects.KioskApi.ServerCommunicationException exception))
                {
                    Logger.LogError($"{exception.Description} Response = <{exception.Response}>", exception);
                }
                else
                {
                    Logger.LogError(e.Message, e);
                }

                UIManager.ShowInfoMessageBox(1912);
            }
        });
    }

    /// <summary>
    /// Volatile so ValidateFieldsInner, which runs on timer and pool threads, reads the latest
    /// value. When true, validation responses are dropped without touching the page.
    /// </summary>
    protected volatile bool _validationFailed;


    /// <summary>
    /// Prefers the bound component's dispatcher and uses UIManager's dispatcher when no component
    /// is bound.
    /// </summary>
    protected Task InvokeAsync(Action workItem) =>
        _component?.InvokeOnUiAsync(workItem) ?? UIManager.InvokeOnUiAsync(workItem);

    protected Task InvokeAsync(Func<Task> workItem) =>
        _component?.InvokeOnUiAsync(workItem) ?? UIManager.InvokeOnUiAsync(workItem);

    /// <summary>
    /// A non-empty generic_template entry in the service dictionary takes precedence. The method
    /// returns after trying the template even when deserialization fails or yields null, so the
    /// server request is never sent in that case.
    /// </summary>
    private async Task SendGetFieldsRequestInner()
    {
        ShowWaitWindow();
        
        var genericTemplate = ServiceDictionary.GetValue<string>(ClienveldeNix.ServiceId, "generic_template");

        if (!string.IsNullOrEmpty(genericTemplate))
        {
            try
            {
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Garvifen.BusinessObjects.GenericPageProperties.GenericTemplate>(genericTemplate);

                if (data != null)
                {
                    // Template properties carry no response-level header decision, so the current
                    // HideHeader value is passed back in.
                    await InvokeAsync(() => CreateInputFields(data.Properties, HideHeader));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                UIManager.ShowInfoMessageBox(1912);
            }

            return;
        }

        var responseData = await SendGetFieldsRequestAsync();

        // A null response leaves the page as it is, with no fields built and no error shown here.
        if (responseData == null)
        {
            return;
        }

        await InvokeAsync(() => CreateInputFields(responseData));
    }

    /// <summary>
    /// Fetches list values for a live input and, on a non-null response, opens the selection popup
    /// for the matching input on the UI thread.
    /// </summary>
    private async Task SendGetLiveFieldsRequestInner(ICollection<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties, string key, string filter)
    {
        var responseData = await SendGetLiveFieldsRequestAsync(properties, key, filter);

        if (responseData == null)
        {
            return;
        }

        await InvokeAsync(() => SelectReceivedLiveValuesAsync(responseData));
    }

    /// <summary>
    /// Called by the QR timer with the single QrProperty. A null response or a set
    /// _validationFailed ends the call before any UI work.
    /// </summary>
    private async Task ValidateFieldsInner(ICollection<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties)
    {
        TResponseData responseData = default;
        responseData = await ValidateFieldsAsync(properties);
        if (responseData == null || _validationFailed)
        {
            return;
        }

        await InvokeAsync(async () =>
        {
            // Clears the additional-service flags before deciding, so they apply to one validation
            // round only.
            ClearParams();

            if (IsPageRefreshNeeded(responseData))
            {
                await CreateInputFields(responseData);
            }
            else
            {
                // Example: a QR poll answered only with a QrProperty and no next QR verification
                // page shows its info message and keeps the timer running, so polling continues.
                if (responseData.Properties.Count() == 1 && responseData.Properties.Single() is Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty && !HasNextQrVerificationPage(responseData))
                {
                    ProcessQrInfoMessage(qrProperty);
                    return;
                }

                // The timer is stopped before leaving the page so no further poll validates
                // against a page that has been replaced.
                await StopQrTimer();

                LoadNextPage(responseData);
            }
        });
    }

    /// <summary>
    /// Empty messages and messages arriving while a popup is already open are discarded. In both
    /// cases the message properties are cleared so the same text is not shown on the next poll.
    /// </summary>
    private void ProcessQrInfoMessage(Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty)
    {
        if (string.IsNullOrEmpty(qrProperty?.InfoMessage) || _popupShowed)
        {
            qrProperty?.ClearInfoMessageProperties();
            return;
        }

        _popupShowed = true;

        // Read into locals before ClearInfoMessageProperties runs, so the close callback uses the
        // values from when the message was shown.
        var closeDialogWindowClose = qrProperty?.CloseDialogWindowClose ?? false;
        var goToMainMenuAfterClose = qrProperty?.GoToMainMenuAfterClose ?? false;

        UIManager.ShowInfoMessageBoxWithTryTranslate(qrProperty.InfoMessage, 30, qrProperty.IsErrorInfoMessage ?? false, false
            , null,
        async () =>
          {
              if (closeDialogWindowClose)
              {
                  UIManager.CloseDialogWindow(true);
              }

              if (goToMainMenuAfterClose)
              {
                  UIManager.LoadDefaultPage();
              }

              // Re-enables QR info messages only after the user has closed the current popup.
              _popupShowed = false;
          }
            , null, false);

        qrProperty.ClearInfoMessageProperties();
    }

    private bool _popupShowed;
    private bool _showPreInfo = true;

    /// <summary>
    /// True only when this instance is a VerificationGenericPageService and the response, as
    /// VerificationResponseData, names a non-empty next page listed in VerificationQrPages. That
    /// page must also differ from VerificationMethodName or equal the one literal name that may
    /// follow itself.
    /// </summary>
    private bool HasNextQrVerificationPage(TResponseData responseData)
    {
        if (responseData != null && this is VerificationGenericPageService)
        {
            var nextPageName = (responseData as VerificationResponseData)?.LoadNextVerificationPage;

            if (!string.IsNullOrEmpty(nextPageName))
            {
                if (VerificationMethodName != nextPageName || nextPageName == "DiiaQrInTwoStep")
                {
                    if (Garvifen.BusinessObjects.ValidationDataKey.VerificationMethodName.VerificationQrPages.Contains(nextPageName))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only a page with one input that has no value yet gets that input shown automatically.
    /// </summary>
    private async Task OnPageControlsUpdatedAsync()
    {
        if (Inputs.Count != 1)
            return;

		var input = Inputs.Single();

        if(input.HasValue)  
			return;
        
		await InvokeAsync(() => input.ShowInput = true);
	}

    /// <summary>
    /// Places the received values on the input whose Key matches OwnerKey. It throws when no input
    /// matches or when the matching input does not accept live values.
    /// </summary>
    private async Task SelectReceivedLiveValuesAsync(Garvifen.BusinessObjects.GenericPageProperties.Responses.RetrieveLiveValuesResponse responseValues)
    {
        var inputsForUpdate = Inputs.FirstOrDefault(i => i.Key == responseValues.OwnerKey);

        if (inputsForUpdate == null)
        {
            throw new ValidationResponseKeyMismatchException(responseValues.OwnerKey, Inputs.Select(i => i.Key).ToArray());
        }

        if (inputsForUpdate is not ILiveValue inputProperty)
        {
            throw new PropertyConfigurationException(inputsForUpdate.Key, inputsForUpdate.GetType());
        }

        inputProperty.ItemsList = responseValues.Values;
        await ShowSelectItemPage(inputProperty);
    }

    private void WatchQr(Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty qrProperty)
    {
        if (qrProperty == null)
        {
            return;
        }

        // The timer calls back every ten seconds, and each tick validates the QR property through
        // ValidateFieldsInner.
        _qrTimer = new AsyncPeriodicTimer(TimeSpan.FromSeconds(10), async () => await CallbackQr(qrProperty), Logger);
    }

    private async Task CallbackQr(Garvifen.BusinessObjects.GenericPageProperties.Properties.QrProperty state)
    {
        if (state == null)
        {
            return;
        }

        await ValidateFieldsInner([state]);
    }

    /// <summary>
    /// Fills an empty PhoneNumber SimpleInput from the first client payment that has a non-null
    /// tel_number, falling back to fin_tel_number. Only digits are kept, so "(12) 34-5" becomes
    /// "12345". Returns true only when a value was written.
    /// </summary>
    private bool TrySetPhoneNumber(List<BaseInput> inputs)
    {
        // if set PhoneNumber


        if (inputs.FirstOrDefault(p => p.Key == "PhoneNumber") is not SimpleInput phoneInput)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(phoneInput.Value))
        {
            return false;
        }

        // if got from autolookup
        var serviceProperty = ClienveldeNixsContext.ClienveldeNixs.FirstOrDefault(cs => cs.HasNotNullVariable("tel_number"));

        var autoSetValue = serviceProperty?.GetValueFor<string>("tel_number") ?? serviceProperty?.GetValueFor<string>("fin_tel_number");

        if (string.IsNullOrEmpty(autoSetValue))
        {
            return false;
        }

        phoneInput.Value = new string(autoSetValue.Where(char.IsDigit).ToArray());

        return true;
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


    /// <summary>
    /// Auto-advance fires only for a single complete, auto-proceeding input that was not
    /// phone-prefilled on a non-dynamic list. That input must be an OrdersInput whose first order
    /// has at most one product. OnNext is waited on synchronously on the thread raising
    /// ListChanged.
    /// </summary>
    private void OnInputsOnListChanged(object sender, ListChangedEventArgs o)
    {
        InputCompleted = Inputs.All(i => i.IsComplete);
        var isAutoProcced = Inputs.All(i => i.IsAutoProcced);

        if (Inputs.Count == 1 && InputCompleted && isAutoProcced && !_autoSetPerformed && !IsDynamicServiceList)
        {
            if (Inputs.FirstOrDefault() is OrdersInput ordersInput && ordersInput.Value.FirstOrDefault().Products.Count <= 1)
            {
                OnNext().WaitTask();
            }
        }
    }

    /// <summary>
    /// Each live input reloads its list through LoadListValuesAsync whenever it raises
    /// LivePropertyChanged. The returned task is not awaited, and the handlers stay attached for
    /// the lifetime of the inputs.
    /// </summary>
    private void WatchKeyValues(IEnumerable<ILiveValue> inputProperties)
    {
        foreach (ILiveValue inputProperty in inputProperties)
        {
            if (inputProperty == null)
            {
                return;
            }

            inputProperty.LivePropertyChanged += (sender, args) =>
            {
                if (sender is not ILiveValue changedInput)
                {
                    return;
                }

                LoadListValuesAsync(changedInput);
            };
        }
    }

    /// <summary>
    /// Throws on null, opens the selection popup and returns without waiting for a choice. The
    /// local OnSelect runs later, when an item is picked, stores it and calls OnNext when
    /// InstantSelect is set.
    /// </summary>
    public async Task ShowSelectItemPage(ISelectValue selectValue)
    {
        if (selectValue == null)
        {
            throw new ArgumentNullException(nameof(selectValue));
        }

        UIManager.ShowSelectLiveValuePopup(selectValue, OnSelect, 60);
        return;

        async Task OnSelect(KeyValueEventArgs args)
        {
            selectValue.SelectedItem = args.SelectedLiveValue;

            if (selectValue.InstantSelect)
            {
                await OnNext();
            }
        }
    }

    /// <summary>
    /// orders_products is removed only when the is_add_additional_service flag was present, and
    /// OnGenericServiceSelected is what sets that flag.
    /// </summary>
    private void ClearParams()
    {
        bool isAddAdditionalService = ClienveldeNix.Remove("is_add_additional_service");

        if (isAddAdditionalService)
        {
            ClienveldeNix.Remove("orders_products");
        }
    }

    /// <summary>
    /// Accepts a GenericServiceItem or a plain name; for any other argument a null name is stored.
    /// The name goes under the key given by GenericServiceItems, or under the literal fallback when
    /// none is given. The additional-service flag is set before calling OnNext.
    /// </summary>
    public async Task OnGenericServiceSelected(object args)
    {
        string name = null;

        if (args is Garvifen.BusinessObjects.GenericPageProperties.GenericServiceItem genericService)
        {
            name = genericService.Name;
        }
        else if (args is string nameStr)
        {
            name = nameStr;
        }

        string key = GenericServiceItems?.SelectedServiceKey ?? "slected_generic_service";

        ClienveldeNix.Update(key, name);
        ClienveldeNix.Update("is_add_additional_service", "1");
        await OnNext();
    }

    /// <summary>
    /// Example: an AggregateException wrapping another AggregateException that holds a
    /// ServerCommunicationException is flattened, the inner exception is returned, and the result
    /// is true. A non-aggregate exception always gives false and a null out value.
    /// </summary>
    private static bool HasServerCommunicationException(Exception exception, out Garvifen.BusinessObjects.KioskApi.ServerCommunicationException kioskException)
    {
        if (exception == null)
        {
            throw new ArgumentNullException(nameof(exception));
        }

        kioskException = null;

        if (exception is not AggregateException aggregateException)
        {
            return false;
        }

        kioskException = aggregateException.Flatten().InnerExceptions
            .FirstOrDefault(x => x is Garvifen.BusinessObjects.KioskApi.ServerCommunicationException) as Garvifen.BusinessObjects.KioskApi.ServerCommunicationException;

        return kioskException != null;
    }

    /// <summary>
    /// Unbinds the component first, so later InvokeAsync calls fall back to UIManager, then stops
    /// the QR timer.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _component = null;

        // We're not unsubscribing events from ourselves here.
        await Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Decides whether a validation response rebuilds the current fields instead of moving to the
    /// next page.
    /// </summary>
    protected abstract bool IsPageRefreshNeeded(TResponseData responseData);

    protected abstract bool IsHideHeaderNeeded(TResponseData responseData);

    protected abstract Task<TResponseData> SendGetFieldsRequestAsync();

    /// <summary>
    /// key and filter identify the live input and the text used to narrow its list values.
    /// </summary>
    protected abstract Task<Garvifen.BusinessObjects.GenericPageProperties.Responses.RetrieveLiveValuesResponse> SendGetLiveFieldsRequestAsync(
        ICollection<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties, string key, string filter);

    protected abstract Task<TResponseData> ValidateFieldsAsync(
        IEnumerable<Garvifen.BusinessObjects.GenericPageProperties.Properties.Property> properties);

    /// <summary>
    /// Reached only after the QR timer has been stopped and the additional-service flags have been
    /// cleared.
    /// </summary>
    protected abstract void LoadNextPage(TResponseData data);

    private async Task ReleaseUnmanagedResources()
    {
        await StopQrTimer();
    }

    /// <summary>
    /// The second StopQrTimer finds the field already nulled and does nothing.
    /// </summary>
    private async Task Dispose(bool disposing)
    {
        await ReleaseUnmanagedResources();
        await StopQrTimer();
    }
}
