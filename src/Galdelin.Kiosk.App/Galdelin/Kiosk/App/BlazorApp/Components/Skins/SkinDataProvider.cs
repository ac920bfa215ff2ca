/*
 * What the pages read from the active skin: its start pages and the text UIDs of the start screen
 * and the info popups. A UID of 0 means the skin shows no such item (the Has* flags).
 */
using Galdelin.Kiosk.Interfaces.Skins;
using Interfaces.Skins;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins;

public class SkinDataProvider
{
    private readonly ISkinManager _skinManager;

    public SkinDataProvider(ISkinManager skinManager)
    {
        _skinManager = skinManager;
    }

    public ISkin ActiveSkin => _skinManager.ActiveSkin;

    public int UiStartUid => ActiveSkin?.UiStartUid ?? 0;

    public int CassetteFullUid => ActiveSkin?.CassetteFullUid ?? 0;

    public int UiStartQrUid => ActiveSkin?.UiStartQrUid ?? 0;

    public bool HasUiStartQrUid => UiStartQrUid > 0;

    public int UiStartQrDescriptionUid => ActiveSkin?.UiStartQrDescriptionUid ?? 0;

    public int UiStartQrMessageUid => ActiveSkin?.UiStartQrMessageUid ?? 0;

    public int InfoPsTgBot => ActiveSkin?.InfoPsTgBotUid ?? 0;

    public int InfoPsTgBotAddress => ActiveSkin?.InfoPsTgBotAddressUid ?? 0;

    public int InfoPsTgBotQRAddress => ActiveSkin?.InfoPsTgBotQRAddressUid ?? 0;

    public bool HasInfoPsTgBotQRAddress => InfoPsTgBotQRAddress > 0;

    public int InfoPsPayStatusQRAddress => ActiveSkin?.InfoPsPayStatusQRAddressUid ?? 0;

    public bool HasInfoPsPayStatusQRAddress => InfoPsPayStatusQRAddress > 0;
}
