/*
 * Shows the technical-error popup. The message is chosen once in OnInitialized, before the first
 * render. Server text from the current payment is used when present. Otherwise a fixed translation
 * is used. Close and MainMenu fire the model callback, then call UIManager.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.CommonExtentions;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ValidationError;

public partial class ValidationErrorBox : PopupBase<ValidationErrorModel>
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

	[Inject]
	protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

	protected IClienveldeNix ClienveldeNix => ClienveldeNixsContext.CurrentItem;

    public string Message { get; set; }

	protected override void OnInitialized()
	{
		// Same source as the message box: the payment's "validate_message", read through
		// PopValueFor.
		string messageText = ClienveldeNix.PopValueFor<string>("validate_message");
		bool hasMessage = !string.IsNullOrEmpty(messageText);

		if (hasMessage)
		{
			// The server text is both the translation key and its fallback, so text with no
			// translation is shown as received.
			Message = LanguageContext.Translate(messageText, messageText);
		}
        else
        {
            // When there is no server text, the translation with uid 350 fills the paragraph, so
            // it is never left blank.
            Message = LanguageContext.Translate(350);
        }

		Logger.LogInformation("Відображення спливаючого вікна 'по тех. причинах'{0}", hasMessage ? $" з серверним повідомленням <{messageText}>" : string.Empty);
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
    /// Закриття поточного вікна
    /// </summary>
    private void Close()
    {
        Model.OnClose.InvokeAsync();
        UIManager.CloseDialogWindow(true);
    }
}

public class ValidationErrorModel : BasePopupModel;
