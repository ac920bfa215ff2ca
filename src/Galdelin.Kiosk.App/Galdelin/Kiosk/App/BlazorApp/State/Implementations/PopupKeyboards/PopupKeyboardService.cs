/*
 * Holds the one on-screen keyboard currently shown and tells the host through OnChange whenever it
 * changes. Each keyboard is wrapped in an envelope, either a render template with its model or a
 * component type with parameters. The input-based ShowKeyboard picks a keyboard component from the
 * input's KeyboardType and builds the matching model with the payment, logo and callbacks. It then
 * passes that model to the generic overload, which also records it. Showing a keyboard replaces
 * any previous one, and ClearAsync removes it.
 */
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.PopupKeyboards;

using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Data;
using Components.GlobalComponents.PopupKeyboards.AmountKeyboard;
using Components.GlobalComponents.PopupKeyboards.DatePicker;
using Components.GlobalComponents.PopupKeyboards.Number;
using Components.GlobalComponents.PopupKeyboards.NumSelect;
using Components.GlobalComponents.PopupKeyboards.PhoneNumber;
using Components.GlobalComponents.PopupKeyboards.Text;
using CommonExtentions.ExtensionHelpers;
using Common.Interfaces.ClientService;
using Common.Interfaces.Inputs;
using Controls;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.GenericPageProperties;

public class PopupKeyboardService
{
    /// <summary>
    /// Raised after every change to Envelope, including clearing it.
    /// </summary>
    public event Func<Task>? OnChange;
    
    /// <summary>
    /// Null means no keyboard is shown.
    /// </summary>
    public RenderEnvelope? Envelope { get; private set; }
    /// <summary>
    /// Set only by the generic component overload, so it keeps its last value after ClearAsync or
    /// after the other overloads.
    /// </summary>
    public IPopupKeyboardModel? Model { get; private set; }
    /// <summary>
    /// The component instance taken from the envelope, or null while no keyboard is shown.
    /// </summary>
    public object? Popup => Envelope?.ComponentInstance;
    
    public async Task ShowKeyboard<TKeyboardModel>(TKeyboardModel model, RenderFragment<TKeyboardModel> template) where TKeyboardModel : IPopupKeyboardModel
    {
        // The model goes to the template, and Model is left unchanged here.
        Envelope = new TemplateEnvelope<TKeyboardModel>(model, template);
        await TaskHelper.InvokeSafeAsync(OnChange);
    }
    
    public async Task ShowKeyboard(Type componentType, Dictionary<string, object>? parameters)
    {
        // The parameters reach the component as given, possibly null, and Model is left unchanged.
        Envelope = new ComponentEnvelope(componentType, parameters);
        await TaskHelper.InvokeSafeAsync(OnChange);
    }
    
    public async Task ShowKeyboard<TKeyboardModel>(Type componentType, TKeyboardModel model, Dictionary<string, object>? parameters = null) where TKeyboardModel : IPopupKeyboardModel
    {
        // A caller's dictionary is written to and any existing Model entry is overwritten, so the
        // component must accept a parameter named Model.
        parameters ??= new Dictionary<string, object>();
        parameters["Model"] = model;
        
        Envelope = new ComponentEnvelope(componentType, parameters);
        Model = model;
        await TaskHelper.InvokeSafeAsync(OnChange);
    }
    
    public async Task ShowKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default,
        EventCallback<object> nextCallback = default,
        GenericServiceItems? genericServiceItems = null)
    {
        // A null input or KeyboardType.None shows nothing and leaves any current keyboard in
        // place.
        if (input is null)
        {
            return;
        }
        
        if (input.KeyboardType is KeyboardType.None)
        {
            return;
        }

        // Types without a case here also show nothing. Only SelectInput receives nextCallback and
        // genericServiceItems, and the other types receive onNext.
        switch (input.KeyboardType)
        {
            case KeyboardType.Number:
                await ShowNumberKeyboard(input, payment, logoImageUrl, onClose, onBack, onNext);
                break;
            case KeyboardType.Phone:
                await ShowPhoneKeyboard(input, payment, logoImageUrl, onClose, onBack, onNext);
                break;
            case KeyboardType.Text:
            case KeyboardType.EngInput:
                await ShowTextKeyboard(input, payment, logoImageUrl, onClose, onBack, onNext);
                break;
            case KeyboardType.DatePicker:
                await ShowDatePickerKeyboard(input, payment, logoImageUrl, onClose, onBack, onNext);
                break;
            case KeyboardType.AmountInput:
                await ShowAmountInputKeyboard(input, payment, logoImageUrl, onClose, onBack, onNext);
                break;
            case KeyboardType.SelectInput:
                // SelectInput uses NumKeyboardSelect, whose next callback carries a value, unlike
                // the parameterless onNext used for the other types.
                await ShowNumKeyboardSelect(input, payment, logoImageUrl, onClose, onBack, nextCallback, genericServiceItems);
                break;
        }
    }
    
    public async Task ShowNumberKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default,
        EventCallback nextCallback = default)
    {
        // Every Show method builds its model from the same input, payment, logo and close, back
        // and next callbacks, then hands it to the generic overload with no extra parameters, so
        // the component gets only Model.
        var model = new NumberKeyboardModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNext = onNext
        };

        // TKeyboardModel is inferred as NumberKeyboardModel, and that model also becomes Model.
        await ShowKeyboard(typeof(NumberKeyboardPopup), model);
    }

    public async Task ShowPhoneKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default)
    {
        var model = new PhoneNumberKeyboardModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNext = onNext,
        };

        await ShowKeyboard(typeof(PhoneNumberKeyboard), model);
    }
        
    public async Task ShowTextKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default)
    {
        var model = new TextKeyboardPopupModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNext = onNext,
        };

        await ShowKeyboard(typeof(TextKeyboardPopup), model);
    }

    public async Task ShowDatePickerKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default)
    {
        var model = new DatePickerKeyboardModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNext = onNext,
        };

        await ShowKeyboard(typeof(DatePickerKeyboard), model);
    }

    public async Task ShowAmountInputKeyboard(
        IInput input, 
        IClienveldeNix? payment = null, 
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback onNext = default)
    {
        var model = new AmountInputKeyboardModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNext = onNext,
        };

        await ShowKeyboard(typeof(AmountInputKeyboard), model);
    }

    public async Task ShowNumKeyboardSelect(
        IInput input, 
        IClienveldeNix? payment = null,
        string? logoImageUrl = null, 
        EventCallback onClose = default, 
        EventCallback onBack = default, 
        EventCallback<object> onNextCallback = default,
        GenericServiceItems? genericServiceItems = null)
    {
        // Differs from the others: the next step is reported through OnNextCallback with a value,
        // and GenericServiceItems is passed along.
        var model = new NumKeyboardSelectModel
        {
            Input = input,
            ClienveldeNix = payment,
            LogoImageUrl = logoImageUrl,
            OnClose = onClose,
            OnBack = onBack,
            OnNextCallback = onNextCallback,
            GenericServiceItems = genericServiceItems,
        };
        
        // As with the others, the previous keyboard is replaced and OnChange is raised.
        await ShowKeyboard(typeof(NumKeyboardSelect), model);
    }
    
    public async Task ClearAsync()
    {
        // When nothing is shown there is nothing to clear, so OnChange is not raised for a call
        // that changes nothing.
        if (Envelope is null)
        {
            return;
        }
        
        Envelope = null;
        await TaskHelper.InvokeSafeAsync(OnChange);
    }
}
