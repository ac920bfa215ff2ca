/*
 * Shows the notice that a payment with the current payment's details cannot be accepted. The
 * markup prints ClienveldeNix.DisplayData when it is not empty. Each button first fires the
 * model's callback, then hands navigation to UIManager.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationFailed;

public partial class ValidationFailedBox : PopupBase<ValidationFailedModel>
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    /// <summary>
    /// Read on every access, so it always reflects whichever payment the context currently holds.
    /// </summary>
    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    /// <summary>
    /// Повернення до головного меню
    /// </summary>
    private void MainMenu()
    {
        // The callback is started without being awaited, so the default page loads without waiting
        // for it to finish.
        Model.OnOk.InvokeAsync();
        UIManager.LoadDefaultPage();
    }

    /// <summary>
    /// Закриття поточного вікна
    /// </summary>
    private void Close()
    {
        Model.OnClose.InvokeAsync();
        UIManager.CloseDialogWindow(true);
    }
}

public class ValidationFailedModel : BasePopupModel;
