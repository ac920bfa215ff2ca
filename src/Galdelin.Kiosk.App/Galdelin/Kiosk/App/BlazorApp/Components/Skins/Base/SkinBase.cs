/*
 * Base for every skin: a subclass supplies Name and its own CSS class, and CssClasses joins that
 * class with a theme class chosen by IsLight, which is theme-dark unless a light variant overrides
 * it. The other virtual members give defaults for start pages, feature flags and numeric ids that
 * skins override, and ToString returns Name.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Interfaces.Skins;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;

public abstract class SkinBase : ISkin
{
    public const string DarkThemeCssClass  = "theme-dark";
    public const string LightThemeCssClass = "theme-light";

    public abstract string Name { get; }

    public virtual bool IsLight => false;

    protected abstract string SkinCssClass { get; }

    /// <summary>
    /// Example: a skin whose IsLight is true combines theme-light with its own class; every other
    /// skin gets theme-dark.
    /// </summary>
    public string CssClasses => CssHelper.Combine(IsLight ? LightThemeCssClass : DarkThemeCssClass, SkinCssClass);

    public virtual string StartPage => "/";

    public virtual string UiStartPage => "UIStart";

    public virtual bool WorksOffline => false;

    public virtual bool IsCashDesk => false;

    public virtual bool IsIdentity => false;

    public virtual bool AnimationsEnabled => true;

    public virtual int UiStartUid => 200;

    public virtual int CassetteFullUid => 2080;

    public virtual bool ShowHeaderForSkin => false;

    public virtual bool GarlandsAnimationsIsEnabled => false;

    public virtual int InfoPsTgBotUid => 2415;

    public virtual int InfoPsTgBotAddressUid => 2414;

    public virtual int InfoPsTgBotQRAddressUid => 3032;

    public virtual int InfoPsPayStatusQRAddressUid => 3031;

    public virtual int UiStartQrUid => 3096;

    public virtual int UiStartQrDescriptionUid => 3097;

    public virtual int UiStartQrMessageUid => 3098;

    public override string ToString()
    {
        return Name;
    }
}
