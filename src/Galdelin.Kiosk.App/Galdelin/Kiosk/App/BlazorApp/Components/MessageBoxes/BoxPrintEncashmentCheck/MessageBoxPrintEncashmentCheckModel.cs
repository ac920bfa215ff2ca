/*
 * Model carrying the message text shown in the pop-up and the receipt text sent to the printer.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.BoxPrintEncashmentCheck;

public class MessageBoxPrintEncashmentCheckModel : BasePopupModel
{
    public string Message { get; set; }
    public string EncshmentCheck { get; init; }
}
