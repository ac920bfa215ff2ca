/*
 * Relays the buttons and events of the general pop-up to the callbacks stored on that pop-up.
 * PopUp mirrors the context's update stream. Each handler reads the current pop-up, closes it
 * through the context, and then invokes its timeout, close, OK or No action. Missing actions are
 * skipped.
 */
using Galdelin.Kiosk.Controls.Context;
using Galdelin.Kiosk.Controls.Context.Data;
using DotNetify;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.ViewModels;

public class PopUpManagerVM : ReactiveVM
{
    #region Fields

    private readonly IPopupContext _popupContext;

    #endregion

    #region Properties

    public ReactiveProperty<IPopUp> PopUp { get; }

    #endregion

    #region Constructor

    public PopUpManagerVM(IPopupContext popupContext)
    {
        _popupContext = popupContext;
        PopUp = _popupContext.Updates.ToReactiveProperty();
    }

    #endregion

    #region Methods

    public Task OnTimeout()
    {
        // The pop-up is read before ClosePopUp and its action runs after it, so an action that
        // opens a new pop-up is not closed by this call.
        IPopUp popUp = _popupContext?.PopUp;
        _popupContext?.ClosePopUp();
        popUp?.OnTimeout?.Invoke();
        return Task.CompletedTask;
    }

    public Task OnClosed()
    {
        IPopUp popUp = _popupContext?.PopUp;
        _popupContext?.ClosePopUp();
        popUp?.OnClose?.Invoke();
        return Task.CompletedTask;
    }

    public Task OnOkClick()
    {
        IPopUp popUp = _popupContext?.PopUp;
        _popupContext?.ClosePopUp();
        popUp?.OkAction?.Invoke();
        return Task.CompletedTask;
    }

    public Task OnNoClick()
    {
        IPopUp popUp = _popupContext?.PopUp;
        _popupContext?.ClosePopUp();
        popUp?.NoAction?.Invoke();
        return Task.CompletedTask;
    }

    #endregion
}
