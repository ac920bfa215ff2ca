/*
 * Builds a payment form from ParameterSource, optionally starting with a phone field, and guides
 * the customer through the fields that are still empty with an on-screen keyboard. CreateTemplate
 * turns the configuration into PaymentTemplateInput descriptors and fills Inputs with one null
 * slot per descriptor. BuildRenderTree renders one labelled input per descriptor and stores each
 * rendered component in the matching slot. Clicking a field calls StartKeyboardAsync, which builds
 * a queue of empty-field indexes and opens the keyboard with back and next handlers that move
 * _currentIndex through that queue. Whenever a field's completion changes, IsComplete is
 * recomputed over all slots and IsCompleteChanged is raised.
 */
using System.Globalization;
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Phone;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using Interfaces;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Payments;
using TranslateComponent = Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator.Translate;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.PaymentTemplate.TemplateContainer;

public class PaymentTemplateContainer : BaseComponent
{
    /// <summary>
    /// TemplateInputs and Inputs are parallel lists: position i of Inputs holds the component
    /// rendered for position i of TemplateInputs. The empty default means nothing is drawn when no
    /// template has been built.
    /// </summary>
    protected IList<PaymentTemplateInput> TemplateInputs { get; private set; } = new List<PaymentTemplateInput>();
    protected List<BaseInput> Inputs { get; private set; } = new();

    /// <summary>
    /// Position inside _indexesOfEmptyFields of the field whose keyboard is shown; -1 means none,
    /// so the first forward step lands on 0.
    /// </summary>
    private int _currentIndex = -1;

    [Inject]
    public IAppUIManager UIManager { get; set; }

    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Inject]
    public IServiceDictionary ServiceDictionary { get; set; }

    [Inject]
    public IMapper Mapper { get; set; }

    [Parameter]
    public IList<PaymentTemplateParams> ParameterSource { get; set; }

    [Parameter]
    public bool IsComplete { get; set; }

    [Parameter]
    public EventCallback<bool> IsCompleteChanged { get; set; }

    /// <summary>
    /// Inputs indexes still to visit, in visit order; null means the queue is rebuilt from Inputs
    /// the next time it is needed.
    /// </summary>
    private List<int> _indexesOfEmptyFields { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The template is built before the first render, so BuildRenderTree already has
        // descriptors to draw.
        await CreateTemplate();

        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
    }

    public Task CreateTemplate()
    {
        try
        {
            // With a null or empty ParameterSource nothing is built, not even the phone field, and
            // TemplateInputs and Inputs stay empty.
            if (ParameterSource?.Any() == true)
            {
                List<PaymentTemplateInput> inputs = new List<PaymentTemplateInput>();

                var needEnterPhoneNumber = ServiceDictionary.GetValue<Boolean>("NeedEnterPhoneNumber", true);

                if (needEnterPhoneNumber)
                {
                    // Added before the configured fields, so the phone field takes index 0 in both
                    // lists.
                    inputs.Add(GetPhoneInput());
                }

                foreach (var item in ParameterSource)
                {
                    inputs.Add(GetInput(item));
                }

                // Slots stay null until render-time reference capture fills them, which is why
                // IsCompleteChangedAsync tolerates null entries.
                Inputs = Enumerable.Repeat<BaseInput>(null, inputs.Count).ToList();

                TemplateInputs = inputs;
            }
        }
        catch (Exception exception)
        {
            // On any failure the error is logged and the screen navigates back instead of showing
            // a partial form.
            Logger.Error(exception, "Error while creating template inputs");
            UIManager.NavigateBack();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets phone input
    /// </summary>
    /// <returns>Phone input if need</returns>
    private PaymentTemplateInput GetPhoneInput()
    {
        // Codes is split on "|" with empty pieces dropped, so "a||b" gives ["a", "b"]; a missing
        // setting leaves Codes null. The PhoneKeyboard type is what BuildRenderTree checks to
        // choose the phone component.
        var phoneNumberInput = new PaymentTemplateInput()
        {
            TemplateParams = new PaymentTemplateInputParam()
            {
                Mask = ServiceDictionary.GetValue<string>("Phone", "Mask"),
                Codes = ServiceDictionary.GetValue<string>("Phone", "Codes")?.Split("|", StringSplitOptions.RemoveEmptyEntries),
                Type = KeyboardType.PhoneKeyboard
            },
            Tag = 1419,
        };

        return phoneNumberInput;
    }

    /// <summary>
    /// Gets payment template input
    /// </summary>
    /// <param name="paymentTemplateParams">Payment template parameters</param>
    /// <returns>Instance of <see cref="PaymentTemplateInput"/> type</returns>
    private PaymentTemplateInput GetInput(PaymentTemplateParams paymentTemplateParams)
    {
        // The mapper copies the configuration into the derived parameter type; Type is then set
        // separately because the source holds the keyboard as a string.
        PaymentTemplateInputParam templateParams = Mapper.Map<PaymentTemplateInputParam>(paymentTemplateParams);

        templateParams.Type = GetKeyboardType(paymentTemplateParams.KeyboardType);

        // A valid culture name is replaced by CultureInfo's canonical form, so "en-us" becomes
        // "en-US". An invalid name is only logged, and the mapped value is kept.
        if (!string.IsNullOrWhiteSpace(paymentTemplateParams.CultureName))
        {
            try
            {
                CultureInfo info = new CultureInfo(paymentTemplateParams.CultureName);
                templateParams.CultureName = info.Name;
            }
            catch (Exception exception)
            {
                Logger.Error(
                    exception, $"Не удалось установить культуру для шаблона {paymentTemplateParams?.ToString()}");
            }
        }

        // ServLangDictId becomes the translation uid used for the field's label and tag.
        return new PaymentTemplateInput
        {
            TemplateParams = templateParams,
            Tag = (int) templateParams.ServLangDictId,
        };
    }

    private KeyboardType GetKeyboardType(string kbType)
    {
        // Unknown or null names fall back to the text keyboard. Note that "AutoCompleteKeyboard"
        // maps to KeyboardType.AutoComplete.
        return kbType switch
        {
            "NumberKeyboard" => KeyboardType.NumberKeyboard,
            "TextKeyboard" => KeyboardType.TextKeyboard,
            "DatePicker" => KeyboardType.DatePicker,
            "AutoCompleteKeyboard" => KeyboardType.AutoComplete,
            _ => KeyboardType.TextKeyboard
        };
    }

    private async Task StartKeyboardAsync(BaseInput input)
    {
        // The queue is rebuilt in field order on every start. This needs every slot to be captured
        // already, and IndexOf returns the first matching position.
        _indexesOfEmptyFields = Inputs.Where(x => !x.IsComplete).Select(x => Inputs.IndexOf(x)).ToList();
        _currentIndex = -1;

        if (input != null)
        {
            // Moves the clicked field to the front, so "next" continues with the other empty
            // fields. For example, empty [0,2,3] with field 2 clicked becomes [2,0,3]. A clicked
            // field that is already complete is not in the queue, so Remove does nothing and
            // Insert still adds it.
            _indexesOfEmptyFields.Remove(Inputs.IndexOf(input));
            _indexesOfEmptyFields.Insert(0, Inputs.IndexOf(input));

            _currentIndex = 0;
        }

        // Both keyboard buttons reuse the queue and _currentIndex set up above.
        await ShowQueuedKeyboardAsync(input);
    }

    private async Task ShowQueuedKeyboardAsync(BaseInput input)
    {
        await UIManager.ShowKeyboard(input, null, "var(--iban-service-image)", default(EventCallback), EventCallback.Factory.Create(this, DisplayThePreviousKeyboard), EventCallback.Factory.Create(this, DisplayTheKeyboardForAnEmptyInputField));
    }

    private async Task IsCompleteChangedAsync(bool args)
    {
        // A slot still null counts as incomplete, and a null list gives false. The bool argument
        // is ignored because the state is read from the components themselves.
        IsComplete = Inputs?.All(x => x?.IsComplete == true) ?? false;

        if (IsCompleteChanged.HasDelegate)
        {
            await IsCompleteChanged.InvokeAsync(IsComplete);
        }
    }

    /// <summary>
    /// Run the <see cref="SelectAndDisplayAKeyboardForAnEmptyInputField"/> method
    /// </summary>
    private async Task DisplayTheKeyboardForAnEmptyInputField()
    {
        // The next button passes false, so the queue is not pruned before moving on.
        await SelectAndDisplayAKeyboardForAnEmptyInputField(needUpdateEmptyFields: false);
    }

    /// <summary>
    /// Select and run display a keyboard for the next empty input field
    /// </summary>
    /// <param name="needUpdateEmptyFields">Need perform update empty fields list or not</param>
    private async Task SelectAndDisplayAKeyboardForAnEmptyInputField(Boolean needUpdateEmptyFields = false)
    {
        // The queue is null before the first session and after one ends, so it is rebuilt from the
        // current field states.
        if (_indexesOfEmptyFields == null)
        {
            _indexesOfEmptyFields = Inputs.Where(x => !x.IsComplete).Select(x => Inputs.IndexOf(x)).ToList();
        }

        // Pruning only removes entries after the current position, so Back can still return to
        // fields already visited.
        if (needUpdateEmptyFields && _currentIndex < _indexesOfEmptyFields.Count - 1)
        {
            // For example, queue [2,0,3] with _currentIndex 0 and field 0 filled in since becomes
            // [2,3].
            _indexesOfEmptyFields?.Skip(_currentIndex + 1)?.Where(x => Inputs[x].IsComplete)?.ToList()?.ForEach(x => _indexesOfEmptyFields.Remove(x));
        }

        _currentIndex++;

        if (_indexesOfEmptyFields != null && _currentIndex >= 0 && _currentIndex <= _indexesOfEmptyFields.Count - 1)
        {
            await ShowQueuedKeyboardAsync(Inputs[_indexesOfEmptyFields[_currentIndex]]);
        }
        else
        {
            // With no entry left, the keyboard dialog closes and the
            // queue is reset for the next session.
            UIManager.CloseDialogWindow(true);

            _indexesOfEmptyFields = null;
        }
    }

    private async Task DisplayThePreviousKeyboard()
    {
        // Stepping back from the first entry leaves _currentIndex at -1, so nothing is shown and
        // the next forward step returns to entry 0.
        _currentIndex--;

        if (_indexesOfEmptyFields != null && _currentIndex >= 0 && _currentIndex <= _indexesOfEmptyFields.Count - 1)
        {
            await ShowQueuedKeyboardAsync(Inputs[_indexesOfEmptyFields[_currentIndex]]);
        }
    }

    protected string Translate(int uid, string propertyName = "Text", string defaultValue = null)
    {
        return LanguageContext.Translate(uid, propertyName, defaultValue);
    }

    protected string TranslateTag(int uid, string defaultValue = null)
    {
        // Same lookup as Translate, but it reads the entry's "Tag" property instead of "Text".
        return LanguageContext.Translate(uid, "Tag", defaultValue);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "templates-container");
        builder.AddAttribute(2, "b-59vm5xg5ht");

        var position = 0;

        foreach (var templateInput in TemplateInputs)
        {
            // Copied on each pass so every capture lambda writes to its own slot and not to the
            // final value of position.
            var index = position;
            var templateParams = templateInput.TemplateParams;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "stack-panel-vertical input-block");
            builder.AddAttribute(5, "b-59vm5xg5ht");

            builder.OpenComponent<TranslateComponent>(6);
            builder.AddComponentParameter(7, "Uid", templateInput.Tag);
            builder.CloseComponent();

            // Phone descriptors get the phone component; every other keyboard type gets the masked
            // text box.
            if (templateParams.Type == KeyboardType.PhoneKeyboard)
            {
                builder.OpenComponent<PhoneInputComplete>(8);
                // When no mask is configured, a fixed display pattern is used instead.
                builder.AddComponentParameter(9, "DisplayPattern", ValueOrDefault.GetValueOrDefault(templateParams.Mask, "+38 (000) 000 00 00"));
                builder.AddComponentParameter(10, "Codes", templateParams.Codes);
                builder.AddComponentParameter(11, "Name", "Phone");
                builder.AddComponentParameter(12, "BindToProperty", "tel_number");
                builder.AddComponentParameter(13, "LabelText", Translate(templateInput.Tag));
                builder.AddComponentParameter(14, "CssClass", "input-width");
                builder.AddComponentParameter(15, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
                builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                // Fills slot index of Inputs with the rendered component, which makes it reachable
                // by StartKeyboardAsync and the completion check.
                builder.AddComponentReferenceCapture(17, component => Inputs[index] = (PhoneInputComplete)component);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ExtTextBoxComplete>(18);
                builder.AddComponentParameter(19, "Tag", TranslateTag(templateInput.Tag));
                builder.AddComponentParameter(20, "LabelText", Translate(templateInput.Tag));
                builder.AddComponentParameter(21, "Name", templateParams.ParamName);
                builder.AddComponentParameter(22, "DisplayPattern", templateParams.DisplayPattern);
                builder.AddComponentParameter(23, "ProcessMask", templateParams.ProcessMask);
                builder.AddComponentParameter(24, "CompleteMask", templateParams.CompleteMask);
                builder.AddComponentParameter(25, "FullMask", templateParams.FullMask);
                builder.AddComponentParameter(26, "MaxChars", (int?)templateParams.MaxChars);
                builder.AddComponentParameter(27, "AutoShift", templateParams.AutoShift);
                builder.AddComponentParameter(28, "CapsLocked", templateParams.CapsLocked);
                builder.AddComponentParameter(29, "CultureName", templateParams.CultureName);
                builder.AddComponentParameter(30, "BindToProperty", templateParams.ParamName);
                builder.AddComponentParameter(31, "KeyboardType", templateParams.Type);
                builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<BaseInput>(this, StartKeyboardAsync));
                builder.AddComponentParameter(33, "IsCompleteChanged", EventCallback.Factory.Create<bool>(this, IsCompleteChangedAsync));
                builder.AddComponentParameter(34, "EnableHorizontalAutoscroll", false);
                // A field whose ParamName contains "iban" in any letter case gets the extra
                // "iban-input" container class.
                builder.AddComponentParameter(35, "ContainerClass", CssHelper.Combine(string.Empty, new string[] { CssHelper.IfTrue(templateParams.ParamName.ToLower().Contains("iban"), "iban-input", null) }));
                builder.AddComponentReferenceCapture(36, component => Inputs[index] = (ExtTextBoxComplete)component);
                builder.CloseComponent();
            }

            builder.CloseElement();

            position++;
        }

        builder.CloseElement();
    }
}
