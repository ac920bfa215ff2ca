/*
 * Shows a validation message from the server, either as an error or as an information notice.
 * OnInitialized takes the message and the info flag from the current payment before the first
 * render. The markup then picks the CSS classes and icon from IsErrorMessageBox. Close and
 * MainMenu fire the model callback, then call UIManager.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationErrorMessage;

public partial class ValidationErrorMessageBox : PopupBase<ValidationErrorMessageModel>
{
    /// <summary>
    /// Starts true, so the box is styled as an error unless the payment carries the info variable.
    /// </summary>
    public bool IsErrorMessageBox { get; set; } = true;
    public string Message {
        get;
        set;
    }

    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    protected override void OnInitialized()
    {
        // The text comes from the payment's "validate_message" value through PopValueFor. If it is
        // empty or null, Message stays unset and the paragraph renders blank.
        string messageText = ClienveldeNix.PopValueFor<string>("validate_message");
        bool hasMessage = !string.IsNullOrEmpty(messageText);

        if (hasMessage)
        {
            // The server text is both the translation key and its fallback, so text with no
            // translation is shown unchanged.
            Message = LanguageContext.Translate(messageText, messageText);
        }

        // Only the presence of the variable is checked, not its value.
        if (ClienveldeNix.HasVariable("validation_error_is_info_message"))
        {
            IsErrorMessageBox = false;
        }

        Logger.LogDebug("Відображення вікна помилки валідації '{0}. IsErrorMessage:{1}.", hasMessage ? $" повідомлення з сервера <{messageText}>" : string.Empty, IsErrorMessageBox);
        base.OnInitialized();
    }

    /// <summary>
    /// Повернення до головного меню
    /// </summary>
    private void MainMenu()
    {
        Model.OnOk.InvokeAsync();
        UIManager.LoadDefaultPage();
    }

    /// <summary>
    /// Закриття вікна
    /// </summary>
    private void Close()
    {
        Model.OnClose.InvokeAsync();
        UIManager.CloseDialogWindow(true);
    }
}

public class ValidationErrorMessageModel : BasePopupModel;
