/*
 * Base for the kiosk's touch-keyboard text fields. Keys arrive through an input mediator, and
 * SubscribeKeyboard points its handlers at Add, RemoveLast, ClearAll and RefreshKeyboard. Each
 * edit builds a candidate value, checks it against ProcessMask and stores it in Content. It then
 * runs one change pipeline that raises ContentChanged, rechecks completeness against CompleteMask,
 * recounts remaining characters and re-renders. After the first render the field may be seeded
 * from a variable of the current payment or from Text. Helpers convert between raw values and the
 * display pattern filled with MaskChar.
 */
using System.Text;
using AutoMapper;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.Interfaces;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Enums;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;

public class BaseInput : BaseComponent, IInput, IKeyboardParams
{
    #region Services
    [Inject]
    public IMapper Mapper { get; set; } = null!;

    [Inject]
    protected IAppUIManager UIManager { get; set; } = null!;

    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; } = null!;

    /// <summary>
    /// Resolved once on first access and cached in _payment, so a later change of the context's
    /// current item is not seen by this instance.
    /// </summary>
    protected IClienveldeNix Payment => _payment ??= ClienveldeNixsContext?.CurrentItem!;
    protected IClienveldeNix? _payment;
    #endregion

    #region Parameters
    [Parameter] public bool HighlightHasError { get; set; }
    [Parameter] public bool HighlightIsActive { get; set; }
    [Parameter] public IInputMediator? InputMediator { get; set; }
    #endregion     

    [Parameter] public KeyboardLanguage Language { get; set; }
    [Parameter] public EventCallback<string> LanguageChanged { get; set; }

    /// <summary>
    /// Raw input content (e.g., "1234567890" without mask)
    /// </summary>
    [Parameter] public string Content { get; set; } = string.Empty;
    
    [Parameter] public string Text { get; set; } = string.Empty;
    
    /// <summary>
    /// Callback for Content (raw value without mask)
    /// </summary>
    [Parameter] public EventCallback<string> ContentChanged { get; set; }
    
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public virtual bool IsTextBinding { get; set; }
    [Parameter] public bool SetValueOnOpen { get; set; } = true;
    [Parameter] public bool IsComplete { get; set; }
    [Parameter] public EventCallback<bool> IsCompleteChanged { get; set; }
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public bool? UseDot { get; set; }
    [Parameter] public EventCallback<bool> UseDotChanged { get; set; }
    [Parameter] public bool IsError { get; set; }
    [Parameter] public EventCallback<bool> IsErrorChanged { get; set; }
    [Parameter] public int CharLeftCount { get; set; }
    [Parameter] public EventCallback<int> CharLeftCountChanged { get; set; }
    [Parameter] public EventCallback<BaseInput> OnClick { get; set; }
    [Parameter] public bool NeedOpenKeyboard { get; set; }
    [Parameter] public virtual KeyboardType KeyboardType { get; set; }
    [Parameter] public string? ProcessMask { get; set; }
    [Parameter] public string? FullMask { get; set; }
    [Parameter] public string? CompleteMask { get; set; }
    [Parameter] public string? CueText { get; set; }
    [Parameter] public virtual string? DisplayPattern { get; set; }
    [Parameter] public char? PatternToken { get; set; }
    [Parameter] public int? MaxChars { get; set; }
    [Parameter] public int? DigitCount { get; set; }
    [Parameter] public string? BindToProperty { get; set; }
    [Parameter] public EventCallback InputComplete { get; set; }
    [Parameter] public virtual string? Tag { get; set; }
    [Parameter] public string? LabelText { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public string? CultureName { get; set; }
    [Parameter] public virtual string? LockedLanguage { get; set; }
    [Parameter] public string? ContainerClass { get; set; }
    [Parameter] public char MaskChar { get; set; } = '•';
    [Parameter] public bool IsActive { get; set; }
    [Parameter] public bool EnableHorizontalAutoscroll { get; set; } = true;
    [Parameter] public bool AllowFutureDates { get; set; } = true;

    /// <summary>
    /// Setting a different input instance copies its masks, pattern, limits and keyboard settings
    /// into this field through SetParrentParms; assigning the same instance again does nothing.
    /// </summary>
    [Parameter]
    public BaseInput? AttachedInput
    {
        get
        {
            return _attachedInput;
        }
        set
        {
            if (_attachedInput == value)
            {
                return;
            }

            _attachedInput = value;
            if (value is not null)
            {
                SetParrentParms(value);
            }
        }
    }
    /// <summary>
    /// A change is forwarded to the mediator at once when one is present; SubscribeKeyboard pushes
    /// the value again when the field takes over the mediator. CapsLocked follows the same rule.
    /// </summary>
    [Parameter]
    public bool AutoShift
    {
        get
        {
            return _autoShift;
        }
        set
        {
            if (_autoShift != value)
            {
                _autoShift = value;

                if (InputMediator is not null)
                {
                    InputMediator.AutoShift = value;
                }
            }
        }
    }

    [Parameter]
    public bool CapsLocked
    {
        get
        {
            return _capsLocked;
        }
        set
        {
            if (_capsLocked != value)
            {
                _capsLocked = value;

                if (InputMediator is not null)
                {
                    InputMediator.CapsLocked = value;
                }
            }
        }
    }

    #region Properties   
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool IsPassword { get; set; }
    /// <summary>
    /// Completeness is tested against Content for password fields and against Text otherwise.
    /// </summary>
    protected string MaskCheckedText => IsPassword ? Content: Text;

    protected bool IsInitialized { get; set; }

    protected virtual char DefaultPatternChar => '*';
    protected IMaskedInput? MaskedInput;

    protected char? _patternTokenValue;
    private BaseInput? _attachedInput;
    private bool _autoShift;
    private bool _capsLocked;

    protected bool IsPatternFull { get; set; }

    protected virtual bool EmptyIsComplete => false;

    /// <summary>
    /// True only when FullMask is set and the raw Content matches it; while true, Add rejects every
    /// key.
    /// </summary>
    public bool IsFull
    {
        get
        {
            var text = Content;
            return !string.IsNullOrEmpty(FullMask) && System.Text.RegularExpressions.Regex.IsMatch(text, FullMask);
        }
    }

    public bool IsEmpty => string.IsNullOrEmpty(Content);

    /// <summary>
    /// Computed on first read from DisplayPattern and PatternToken (or DefaultPatternChar '*') and
    /// then cached, so later changes to either, including through SetParrentParms, leave the token
    /// as it was.
    /// </summary>
    public char PatternTokenValue
    {
        get
        {
            if (!_patternTokenValue.HasValue)
            {
                var value = MaskHelpers.GetPatternChar(DisplayPattern, PatternToken ?? DefaultPatternChar);
                _patternTokenValue = value;
                return value;
            }

            return _patternTokenValue.Value;
        }
    }    

    #endregion

    /// <summary>
    /// Validates the whole candidate Content + value, not the key alone. Example: ProcessMask
    /// ^\d{0,4}$ and Content "123": Add("4") gives "1234", which matches, so it is stored, the
    /// error clears and the pipeline runs; Add("a") gives "123a", which fails, so Content stays and
    /// IsError becomes true.
    /// </summary>
    public virtual async Task<bool> Add(string value)
    {
        if (IsFull || IsPatternFull)
            return false;

        var newContent = Content + value;

        if (CanProceed(newContent))
        {
            await SetContentValue(newContent);
            await SetIsError(false);
            await OnContentChegedAsync();
            return true;
        }

        await SetIsError(true);
        StateHasChanged();
        return false;
    }

    public virtual async Task ClearAll()
    {
        await SetContentValue(string.Empty);
        await SetIsError(false);
        await OnContentChegedAsync();
    }

    /// <summary>
    /// On empty content nothing is removed, but the error flag is still cleared and the change
    /// pipeline still runs.
    /// </summary>
    public virtual async Task RemoveLast()
    {
        if (Content?.Length > 0)
        {
            await SetContentValue(Content.Remove(Content.Length - 1));
        }

        await SetIsError(false);
        await OnContentChegedAsync();
    }

    /// <summary>
    /// Accepts a value that may still carry the display pattern, strips it to raw characters, then
    /// applies ProcessMask; a failing value is dropped without setting IsError, unlike Add.
    /// </summary>
    public virtual async Task SetContent(string value)
    {
        // Извлекаем сырые данные из замаскированного значения
        var rawValue = ExtractRawFromMasked(value, DisplayPattern, PatternTokenValue, MaskChar);
        
        if (CanProceed(rawValue))
        {
            await SetContentValue(rawValue);
            await OnContentChegedAsync();
        }
    }

    /// <summary>
    /// Every new Content is passed to the attached masked input, if there is one, so its display
    /// follows.
    /// </summary>
    protected virtual async Task SetContentValue(string value)
    {
        Content = value;

        await (MaskedInput?.OnContentUpdated(Content)).InvokeNullable();
    }

    public virtual async Task ContentCheged()
    {

    }

    /// <summary>
    /// Events fire only when completeness changes: InputComplete first (and only when the field
    /// became complete), then IsCompleteChanged.
    /// </summary>
    public virtual async Task UpdateIsComplete()
    {
        var oldValue = IsComplete;
        IsComplete = GetIsComplete();
        if (IsComplete != oldValue)
        {
            await OnInputComplete();
            await IsCompleteChanged.InvokeAsync(IsComplete);
        }
    }

    /// <summary>
    /// Counts against Text, not Content. Example: MaxChars 10 and Text "abc" give 7. Nothing
    /// happens when MaxChars is null or 0, and a negative result is not reported, so the last count
    /// stays.
    /// </summary>
    public virtual async Task UpdateCharLeftCount()
    {
        if (MaxChars > 0)
        {
            var charLeftCount = MaxChars.Value - Text.Length;
            if (charLeftCount >= 0 && CharLeftCount != charLeftCount)
            {
                CharLeftCount = charLeftCount;
                if (CharLeftCountChanged.HasDelegate)
                {
                    await CharLeftCountChanged.InvokeAsync(CharLeftCount);
                }
            }
        }
    }

    /// <summary>
    /// Copies configuration only; Content, Text and the error and completion flags are untouched.
    /// AutoShift and CapsLocked go through their setters, so they also reach the mediator.
    /// </summary>
    public virtual void SetParrentParms(BaseInput input)
    {
        ProcessMask = input.ProcessMask;
        CompleteMask = input.CompleteMask;
        FullMask = input.FullMask;
        CueText = input.CueText;
        DisplayPattern = input.DisplayPattern;
        PatternToken = input.PatternToken;
        MaskChar = input.MaskChar;
        MaxChars = input.MaxChars;
        DigitCount = input.DigitCount;
        UseDot = input.UseDot;
        AutoShift = input.AutoShift;
        CapsLocked = input.CapsLocked;
        Language = input.Language;
        LockedLanguage = input.LockedLanguage;
        CultureName = input.CultureName;
        AllowFutureDates = input.AllowFutureDates;
    }

    protected async Task OnInputComplete()
    {
        if (IsComplete)
        {
            if (InputComplete.HasDelegate)
            {
                await InputComplete.InvokeAsync();
            }
        }
    }

    #region Delegates
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        SubscribeKeyboard();
    }


    /// <summary>
    /// The first render sets IsInitialized, which UpdateBindValue needs before it writes. A
    /// BindToProperty variable takes precedence; Text seeds the field only when no property is
    /// bound, the field is text-bound and not a password. An empty stored value, or one equal to
    /// Content, is not applied.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            IsInitialized = true;

            if (!string.IsNullOrEmpty(BindToProperty))
            {
                var variableValue = Payment?.Variables.TryGetStringValueFor(BindToProperty);
                if (!string.IsNullOrEmpty(variableValue) && Content != variableValue)
                {
                    await OnSetBindValue(variableValue);
                }
            }
            else if (IsTextBinding && !IsPassword && !string.IsNullOrEmpty(Text))
            {
                await OnSetBindValue(Text);
            }
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    /// <summary>
    /// Default seeding goes through SetContent, so the bound value is stripped of the display
    /// pattern and checked against ProcessMask before it is stored.
    /// </summary>
    protected virtual Task OnSetBindValue(string value)
    {
        return SetContent(value);
    }

    /// <summary>
    /// Присоеденяем хендлеры клавиатуры к инпуту
    /// </summary>
    protected void SubscribeKeyboard()
    {
        // The mediator holds a single set of handlers, so after this call every key goes to this
        // instance until another input subscribes. The mediator's Language is given CultureName,
        // not the Language parameter.
        if (InputMediator is not null)
        {
            InputMediator.KeyHandler = Add;
            InputMediator.ClearLastHandler = RemoveLast;
            InputMediator.ClearAllHandler = ClearAll;
            InputMediator.RefreshKeyboardHandler = RefreshKeyboard;
            InputMediator.Input = this;

            InputMediator.UseDot = UseDot;
            InputMediator.AutoShift = AutoShift;
            InputMediator.CapsLocked = CapsLocked;

            InputMediator.Language = CultureName;
            InputMediator.LockedLanguage = LockedLanguage;
        }
    }

    /// <summary>
    /// ContentCheged runs before the completeness and character checks, and both read Text for
    /// non-password fields, so whatever an override sets there is what they see.
    /// </summary>
    protected async Task OnContentChegedAsync()
    {
        await ContentChanged.InvokeAsync(Content);
        await ContentCheged();
        await UpdateIsComplete();
        await UpdateCharLeftCount();
        StateHasChangedSafe();
    }
    #endregion

    #region Bussines

    /// <summary>
    /// EmptyIsComplete decides what a missing CompleteMask means: when true the field is complete
    /// without a mask, otherwise it is never complete. An invalid CompleteMask is logged and
    /// treated as incomplete.
    /// </summary>
    protected virtual bool GetIsComplete()
    {
        try
        {
            var value = MaskCheckedText ?? string.Empty;

            if (EmptyIsComplete)
            {
                return (string.IsNullOrEmpty(CompleteMask) ||
                    System.Text.RegularExpressions.Regex.IsMatch(value, CompleteMask));
            }
            else
            {
                return (!string.IsNullOrEmpty(CompleteMask) &&
                    System.Text.RegularExpressions.Regex.IsMatch(value, CompleteMask));
            }
        }
        catch (ArgumentException ex)
        {
            Logger.LogError(ex, "Невалидные параматры с базы данных для CompleteMask {CompleteMask}", CompleteMask);
        }

        return false;
    }

    /// <summary>
    /// Without ProcessMask any value passes; an invalid pattern is logged and rejects every value.
    /// </summary>
    protected virtual bool CanProceed(string value)
    {
        try
        {
            return string.IsNullOrEmpty(ProcessMask) ||
                System.Text.RegularExpressions.Regex.IsMatch(value, ProcessMask);
        }
        catch (ArgumentException ex)
        {
            Logger.LogError(ex, "Невалидные параматры с базы данных для ProcessMask {ProcessMask}", ProcessMask);
        }

        return false;
    }

    protected virtual void UpdateBindPaymentValue()
    {
        UpdateBindValue(Text);
    }

    protected virtual Task RefreshKeyboard()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The keyboard opens only when NeedOpenKeyboard is set and KeyboardType is not None; OnClick
    /// is raised afterwards in either case.
    /// </summary>
    protected virtual async Task OnClickHandler()
    {
        if (NeedOpenKeyboard && KeyboardType != KeyboardType.None)
        {
            await UIManager.ShowKeyboard(this);
        }

        if (OnClick.HasDelegate)
        {
            await OnClick.InvokeAsync(this);
        }

    }
    /// <summary>
    /// Re-renders and raises IsErrorChanged only on a real change.
    /// </summary>
    public Task SetIsError(bool value)
    {
        if (value != IsError)
        {
            IsError = value;
            StateHasChanged();
            return IsErrorChanged.InvokeAsync(IsError);
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Utils

    /// <summary>
    /// Writes nothing before the first render, without BindToProperty or without a current payment.
    /// Values are stored as VariableType.Input.
    /// </summary>
    protected void UpdateBindValue(string value)
    {
        if (string.IsNullOrEmpty(BindToProperty) || Payment is null || !IsInitialized)
        {
            return;
        }
        Payment.Variables.Update(BindToProperty, value, VariableType.Input);
    }
    
    /// <summary>
    /// Walks the display pattern and keeps only the characters in token slots, skipping MaskChar
    /// fillers and matching separators. Example: pattern "**.**", token '*', MaskChar '•' and
    /// "12.3•" give "123". With no value or no pattern the input comes back unchanged.
    /// </summary>
    protected string ExtractRawFromMasked(string maskedValue, string pattern, char patternToken, char maskChar)
    {
        if (string.IsNullOrEmpty(maskedValue) || string.IsNullOrEmpty(pattern))
            return maskedValue;
        
        var result = new StringBuilder();
        int maskedIndex = 0;
        
        foreach (char p in pattern)
        {
            if (p == patternToken)
            {
                // Пропускаем maskChar'ы в замаскированном значении
                while (maskedIndex < maskedValue.Length && maskedValue[maskedIndex] == maskChar)
                    maskedIndex++;
                
                // Читаем вводимый символ
                if (maskedIndex < maskedValue.Length)
                {
                    char c = maskedValue[maskedIndex];
                    if (c != maskChar)
                        result.Append(c);
                    maskedIndex++;
                }
            }
            else
            {
                // Пропускаем разделитель
                if (maskedIndex < maskedValue.Length && maskedValue[maskedIndex] == p)
                    maskedIndex++;
            }
        }
        
        return result.ToString();
    }
    
    /// <summary>
    /// Reverse of ExtractRawFromMasked: fills token slots from the raw value, pads the rest with
    /// MaskChar and always writes separators, skipping a raw character equal to the separator.
    /// Example: "123" or "12.3" with pattern "**.**" both give "12.3•". A raw character equal to
    /// MaskChar uses up its slot without being written.
    /// </summary>
    protected string ApplyMaskToRaw(string rawValue, string pattern, char patternToken, char maskChar)
{
    if (string.IsNullOrEmpty(rawValue) || string.IsNullOrEmpty(pattern))
        return rawValue;
    
    var result = new StringBuilder();
    int rawIndex = 0;
    
    foreach (char c in pattern)
    {
        if (c == patternToken)
        {
            // Вставляем символ из rawValue или maskChar, если raw кончился
            if (rawIndex < rawValue.Length)
            {
                char rawChar = rawValue[rawIndex];
                if (rawChar != maskChar)
                    result.Append(rawChar);
                rawIndex++;
            }
            else
            {
                // Добавляем маску для оставшихся позиций
                result.Append(maskChar);
            }
        }
        else
        {
            // Пропускаем символ из rawValue, если он совпадает с разделителем
            if (rawIndex < rawValue.Length && rawValue[rawIndex] == c)
                rawIndex++;
            
            // Добавляем разделитель
            result.Append(c);
        }
    }
    
    return result.ToString();
}

    #endregion

    #region IInput
    public bool IsKeyboardTarget { get; private set; }

    public async Task SetIsKeyboardTarget(bool value)
    {
        if (value == IsKeyboardTarget) return;

        IsKeyboardTarget = value;
        await InvokeOnUiAsync(StateHasChangedSafe);
    }

    /// <summary>
    /// Hands the mediator to this field in order: the input it currently serves is deactivated, its
    /// handlers are pointed here, then this field is marked active. Without a mediator nothing
    /// happens.
    /// </summary>
    public virtual async Task ActivateInput()
    {
        if (InputMediator is not null)
        {
            await InputMediator.Input.SetIsActive(false);
            SubscribeKeyboard();
            await SetIsActive(true);
        }
    }

    /// <summary>
    /// The given mediator replaces the current one before activation, so its keys come here
    /// afterwards.
    /// </summary>
    public virtual Task ActivateInput(IInputMediator inputMediator)
    {
        InputMediator = inputMediator;
        return ActivateInput();
    }
    public async Task SetIsActive(bool isActive)
    {
        if (isActive == IsActive) return;
        IsActive = isActive;
        await InvokeOnUiAsync(StateHasChangedSafe);
    }
    #endregion


}
