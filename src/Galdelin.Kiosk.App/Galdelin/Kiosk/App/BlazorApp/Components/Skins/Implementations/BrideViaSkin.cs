/*
 * Dark skin with its own CSS class that replaces all seven of SkinBase's numeric ids for the
 * InfoPs and UiStart QR members with its own values; light variants inherit them.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

public class BrideViaSkin : SkinBase
{
    public override string Name => "BrideVia";

    protected override string SkinCssClass => "taltatro-bank-skin";

    public override int InfoPsTgBotUid => 3033;

    public override int InfoPsTgBotAddressUid => 3034;

    public override int InfoPsTgBotQRAddressUid => 3035;

    public override int InfoPsPayStatusQRAddressUid => 3036;

    public override int UiStartQrUid => 3099;

    public override int UiStartQrDescriptionUid => 3100;

    public override int UiStartQrMessageUid => 3101;
}
