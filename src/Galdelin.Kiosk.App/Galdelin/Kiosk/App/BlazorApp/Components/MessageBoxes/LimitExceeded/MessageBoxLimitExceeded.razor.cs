/*
 * Cash-limit notice that reads the current payment from the injected payments context and closes
 * through UIManager with true.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.LimitExceeded;

using GlobalComponents.Translator;
using Base;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Microsoft.AspNetCore.Components;

public class MessageBoxLimitExceededModel : BasePopupModel
{
    /// <summary>
    /// When null, the markup asks the user to change the top-up sum instead of showing an amount
    /// due.
    /// </summary>
    public decimal? PayAmount { get; set; }
}

public partial class MessageBoxLimitExceeded
{
    [Inject]
    protected IClienveldeNixsContext ClienveldeNixsContext { get; set; }

    public IClienveldeNix ClienveldeNix => ClienveldeNixsContext?.CurrentItem;

    private Task Close()
    {
        UIManager.CloseDialogWindow(true);
        return Task.CompletedTask;
    }
}
