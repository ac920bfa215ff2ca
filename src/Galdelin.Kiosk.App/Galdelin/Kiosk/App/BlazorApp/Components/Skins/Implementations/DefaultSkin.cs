/*
 * Plain dark skin that sets only its name and CSS class, keeping every SkinBase default.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Implementations
{
    public class DefaultSkin : SkinBase
    {
        public override string Name => "Default";

        protected override string SkinCssClass => "default-skin";
    }
}
