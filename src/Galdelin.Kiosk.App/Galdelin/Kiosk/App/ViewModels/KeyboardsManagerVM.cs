/*
 * Relays the buttons and events of the on-screen keyboard pop-up to the callbacks stored on that
 * pop-up. KeyboardPopUp mirrors the context's update stream, so the view shows whichever pop-up
 * the context currently holds. Each handler takes the same steps: it reads the current pop-up,
 * asks the context to close it, and then runs the matching callback. OK passes the text typed into
 * the attached keyboard context to OnOk, while timeout, close and back run their parameterless
 * actions.
 */
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Context.Data.Keyboards;
using Galdelin.Kiosk.Controls.Context.KeyboardPopUps;
using DotNetify;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels;

public class KeyboardsManagerVM : ReactiveVM
{
    #region Fields

    private readonly IKeyboardContext _keyboardContext;
    private readonly IPopUpKeyboardsContext _popUpKeyboardsContext;

    #endregion

    #region Properties

    public ReactiveProperty<IKeyboardPopUp> KeyboardPopUp { get; }

    #endregion

    #region Constructor

    public KeyboardsManagerVM(IPopUpKeyboardsContext popUpKeyboardsContext, IKeyboardContext keyboardContext)
    {
        _popUpKeyboardsContext = popUpKeyboardsContext;
        _keyboardContext = keyboardContext;

        KeyboardPopUp = _popUpKeyboardsContext.Updates.ToReactiveProperty();
    }

    #endregion

    #region Methods

    public Task OnTimeout()
    {
        // The pop-up is captured before closing, so its callback still runs afterwards. Because
        // the callback runs after the close, a callback that opens another pop-up is not closed by
        // this call.
        IKeyboardPopUp keyboardPopUp = _popUpKeyboardsContext?.KeyboardPopUp;
        _popUpKeyboardsContext?.ClosePopUpKeyboard();
        keyboardPopUp?.OnTimeout?.Invoke();
        return Task.CompletedTask;
    }

    public Task OnClosed()
    {
        IKeyboardPopUp keyboardPopUp = _popUpKeyboardsContext?.KeyboardPopUp;
        _popUpKeyboardsContext?.ClosePopUpKeyboard();
        keyboardPopUp?.OnClose?.Invoke();
        return Task.CompletedTask;
    }

    public Task OnOkClick()
    {
        IKeyboardPopUp keyboardPopUp = _popUpKeyboardsContext?.KeyboardPopUp;
        _popUpKeyboardsContext?.ClosePopUpKeyboard();
        // OnOk receives the keyboard context's current content, or null when there is no context.
        keyboardPopUp?.OnOk(_keyboardContext?.Content);
        return Task.CompletedTask;
    }

    public Task OnBackClick()
    {
        IKeyboardPopUp keyboardPopUp = _popUpKeyboardsContext?.KeyboardPopUp;
        _popUpKeyboardsContext?.ClosePopUpKeyboard();
        keyboardPopUp?.BackAction?.Invoke();
        return Task.CompletedTask;
    }

    #endregion
}
