/*
 * The common buttons' commands over the UI manager: back goes to the previous page, home to the
 * default page, offer shows the offer popup, and leaving a service returns from it. Each callback
 * is made for the component that shows the button.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Interfaces.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Controls.Commands;

public class WindowCommands : IWindowCommands
{
    private readonly IUIManager _uiManager;
    private readonly IClienveldeNixsContext _clienveldeNixsContext;
    private readonly IPhoneNumberVerificationClient _phoneNumberVerificationClient;
    private readonly ILogger<WindowCommands> _logger;

    public WindowCommands(IUIManager uiManager, IClienveldeNixsContext clienveldeNixsContext,
        IPhoneNumberVerificationClient phoneNumberVerificationClient, ILogger<WindowCommands> logger)
    {
        _uiManager = uiManager;
        _clienveldeNixsContext = clienveldeNixsContext;
        _phoneNumberVerificationClient = phoneNumberVerificationClient;
        _logger = logger;
    }

    public IButtonCommand Create(object receiver, Func<Task> execute, Func<bool> canExecute = null)
        => new ButtonCommand(EventCallback.Factory.Create(receiver, execute), canExecute);

    public IButtonCommand BackCommandCreate(object receiver)
        => new ButtonCommand(EventCallback.Factory.Create(receiver, () => _uiManager.NavigateBack(true)));

    public IButtonCommand HomeCommandCreate(object receiver)
        => new ButtonCommand(EventCallback.Factory.Create(receiver, _uiManager.LoadDefaultPage));

    public IButtonCommand OfferCommandCreate(object receiver)
        => new ButtonCommand(EventCallback.Factory.Create(receiver, () => _uiManager.ShowOfferPopup()));

    public IButtonCommand ReturnFromServiceCommandCreate(object receiver)
        => new ButtonCommand(EventCallback.Factory.Create(receiver, _uiManager.ReturnFromService));

    public async Task BackCommandUpdateCnsAndBackCommand()
    {
        long? cnsId = _clienveldeNixsContext.ClientCnsId;
        if (cnsId is > 0)
        {
            try
            {
                await _phoneNumberVerificationClient.UpdateUsedCns(new UpdateUsedCnsRequest(cnsId.Value));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не вдалося позначити підтвердження {CnsId} як використане", cnsId);
            }
        }

        _uiManager.NavigateBack(true);
    }
}
