/*
 * Dark skin that sets only its name and CSS class over the SkinBase defaults.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations;

public class VelritroSkin : SkinBase
{
    public override string Name => "Velritro";

    protected override string SkinCssClass => "velritro-skin";
}
