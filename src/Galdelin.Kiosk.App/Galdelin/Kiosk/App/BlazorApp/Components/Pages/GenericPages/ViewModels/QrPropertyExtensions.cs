/*
 * A QR field's info message is shown once: after it has been shown (or dropped) the message and
 * what it asks for on close are cleared, so the next poll of the same field does not show it again.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.ViewModels;

public static class QrPropertyExtensions
{
    public static void ClearInfoMessageProperties(this QrProperty qrProperty)
    {
        qrProperty.InfoMessage = null;
        qrProperty.IsErrorInfoMessage = null;
        qrProperty.CloseDialogWindowClose = null;
        qrProperty.GoToMainMenuAfterClose = null;
    }
}
