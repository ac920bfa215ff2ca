/*
 * Connects the on-screen keyboard to whichever input is active. The keyboard side assigns the
 * handler delegates, callers send keys and clear requests through the Send methods, and each mode
 * property forwards its new value to its Changed delegate. Setting Input moves the keyboard-target
 * highlight from the old field to the new one. Dispose drops every delegate and removes the
 * highlight from the current input.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.State.Implementations.Inputs;

public class InputMediator : IInputMediator, IDisposable
{
    private readonly ILogger<InputMediator> _logger;
    private BaseInput _input;
    private bool? _useDot;
    private bool? _autoShift;
    private bool? _capsLocked;
    private string _language;
    private string _lockedLanguage;

    public InputMediator(ILogger<InputMediator> logger)
    {
        _logger = logger;
    }

    public Func<string, Task<bool>> KeyHandler { get; set; }
    public Func<Task> ClearLastHandler { get; set; }
    public Func<Task> ClearAllHandler { get; set; }

    public BaseInput Input
    {
        get => _input;
        set
        {
            // Reassigning the same input returns here, so its highlight is not toggled.
            if (_input == value) return;

            var previousInput = _input;
            _input = value;

            // Both calls are started without awaiting; the helper logs their failures, so the
            // discarded tasks do not surface exceptions.
            _ = SetKeyboardTargetSafeAsync(previousInput, false);
            _ = SetKeyboardTargetSafeAsync(value, true);
        }
    }

    private async Task SetKeyboardTargetSafeAsync(BaseInput input, bool value)
    {
        if (input == null)
            return;

        try
        {
            await input.SetIsKeyboardTarget(value);
        }
        catch (Exception ex)
        {
            // Це pure visual flag. Він не повинен ламати focus/input/navigation flow,
            // якщо через DI/runtime не вдалося оновити підсвітку поля.
            _logger.LogError(ex, "Не вдалося оновити підсвітку активного поля вводу.");
        }
    }

    /// <summary>
    /// Keyboard is only stored here; this class never calls it.
    /// </summary>
    public BaseKeyboard Keyboard { get; set; }

    public bool? UseDot
    {
        get => _useDot;
        set
        {
            // The setters notify even when the value is unchanged, and the Task the handler
            // returns is not awaited.
            _useDot = value;
            UseDotChanged?.Invoke(value);
        }
    }
    public Func<bool?, Task> UseDotChanged { get; set; }

    public bool? AutoShift
    {
        get => _autoShift;
        set
        {
            _autoShift = value;
            AutoShiftChanged?.Invoke(value);
        }
    }
    public Func<bool?, Task> AutoShiftChanged { get; set; }

    public bool? CapsLocked
    {
        get => _capsLocked;
        set
        {
            _capsLocked = value;
            CapsLockedChanged?.Invoke(value);
        }
    }
    public Func<bool?, Task> CapsLockedChanged { get; set; }

    public string Language
    {
        get => _language;
        set
        {
            _language = value;
            LanguageChanged?.Invoke(value);
        }
    }
    public Func<string, Task> LanguageChanged { get; set; }
    public string LockedLanguage
    {
        get => _lockedLanguage;
        set
        {
            _lockedLanguage = value;
            LockedLanguageChanged?.Invoke(value);
        }
    }
    public Func<string, Task> LockedLanguageChanged { get; set; }

    /// <summary>
    /// With no handler attached, the result is false.
    /// </summary>
    public Task<bool> SendKey(string key) => KeyHandler?.Invoke(key) ?? Task.FromResult(false);
    public Task SendClearLast() => ClearLastHandler?.Invoke() ?? Task.CompletedTask;
    public Task SendClearAll() => ClearAllHandler?.Invoke() ?? Task.CompletedTask;

    public Func<Task> RefreshKeyboardHandler { get; set; }

    public Task SendRefreshKeyboard()
        => RefreshKeyboardHandler?.Invoke() ?? Task.CompletedTask;

    public void Dispose()
    {
        // UseDot, AutoShift, CapsLocked and both language values keep their last values after
        // Dispose.
        KeyHandler = null;
        ClearLastHandler = null;
        ClearAllHandler = null;

        UseDotChanged = null;
        AutoShiftChanged = null;
        CapsLockedChanged = null;
        LanguageChanged = null;
        LockedLanguageChanged = null;

        Keyboard = null;

        // _input is cleared directly, bypassing the Input setter, so no new target is highlighted
        // and only the old one is switched off.
        var input = _input;
        _input = null;

        _ = SetKeyboardTargetSafeAsync(input, false);
        RefreshKeyboardHandler = null;

    }
}
