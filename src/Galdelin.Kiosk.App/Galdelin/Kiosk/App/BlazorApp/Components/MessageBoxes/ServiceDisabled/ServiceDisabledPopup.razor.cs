/*
 * Warns that a service is unavailable. The printer state picks which translation the markup shows.
 * Unlike the validation boxes, Close and MainMenu call UIManager directly and never invoke model
 * callbacks.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.Common;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.ServiceDisabled;

public partial class ServiceDisabledPopup : PopupBase<ServiceDisabledModel>
{
    [Inject]
    public IPaymentsReceiver PaymentsReceiver { get; set; }

    /// <summary>
    /// The markup calls this on every render, so the text follows the printer state at that moment.
    /// </summary>
    public int GetUid()
    {
        // Any state other than Ready, not only a fault, selects uid 993. Otherwise uid 204 is
        // shown.
        if (PaymentsReceiver.PrinterState != global::Interfaces.Printers.Enum.PrinterState.Ready)
        {
            return 993;
        }

        return 204;
    }

    /// <summary>
    /// Повернення до головного меню
    /// </summary>
    private Task MainMenu()
    {
        UIManager.LoadDefaultPage();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Закриття поточного вікна
    /// </summary>
    private Task Close()
    {
        UIManager.CloseDialogWindow(true);
        return Task.CompletedTask;
    }
}
