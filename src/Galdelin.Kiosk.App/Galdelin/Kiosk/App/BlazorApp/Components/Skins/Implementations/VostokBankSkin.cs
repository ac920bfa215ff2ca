/*
 * Dark skin that sets only its name and CSS class over the SkinBase defaults.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

public class VostokBankSkin : SkinBase
{
    public override string Name => "VostokBank";

    protected override string SkinCssClass => "vostok-bank-skin";
}
