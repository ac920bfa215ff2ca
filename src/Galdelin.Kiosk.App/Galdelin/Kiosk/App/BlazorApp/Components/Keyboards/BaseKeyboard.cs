/*
 * Base for on-screen keyboards that forward key presses to whichever input the mediator currently
 * serves. OnClickKey dispatches each press by its KeyAction to the virtual EnterValue, ClearLast
 * or ClearAll, which subclasses may override. On initialization the keyboard registers itself and
 * its RefreshKeyboard hook with the mediator.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.Primitives.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards;

public abstract class BaseKeyboard : BaseComponent
{
    [Parameter] public IInputMediator InputMediator { get; set; }
    [Inject] public ILanguageContext LanguageContext { get; set; }
    [Parameter] public bool IsLightTheme { get; set; }
    
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await SubscribeInput();
    }

    /// <summary>
    /// A null args value falls to the default branch and is ignored without logging, while an
    /// unknown action is only logged. In both cases a completed task is returned.
    /// </summary>
    protected Task OnClickKey(KeyPressEventArgs? args)
    {
        switch (args?.KeyAction)
        {
            case KeyAction.EnterValue:
                // The Task<bool> from the mediator is returned as a plain Task, so its result is
                // not examined here.
                return EnterValue(args.Value);
            case KeyAction.ClearLast:
                return ClearLast(args);
            case KeyAction.ClearAll:
                return ClearAll(args);
            default:
                if(args != null)
                    Logger.LogInformation($"Невідома дія: {args.KeyAction}.");
                break;
        }

        return Task.CompletedTask;
    }
    
    
    public virtual Task<bool> EnterValue(string value)
    {
        return InputMediator.SendKey(value);
    }

    public virtual async Task ClearLast(KeyPressEventArgs args)
    {
        await InputMediator.SendClearLast();
    }

    public virtual async Task ClearAll(KeyPressEventArgs args)
    {
        await InputMediator.SendClearAll();
    }

    /// <summary>
    /// This is assigned to the mediator's RefreshKeyboardHandler and does nothing unless a subclass
    /// overrides it.
    /// </summary>
    protected virtual Task RefreshKeyboard()
    {
        return Task.CompletedTask;
    }

    private Task SubscribeInput()
    {
        // Registration happens only if InputMediator is already set when the keyboard initializes;
        // a mediator supplied later is not wired up.
        if (InputMediator != null)
        {
            InputMediator.RefreshKeyboardHandler = RefreshKeyboard;
            InputMediator.Keyboard = this;
        }
        return Task.CompletedTask;
    }
}
