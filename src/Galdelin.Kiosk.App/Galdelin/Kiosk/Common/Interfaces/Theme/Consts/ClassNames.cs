/*
 * String constants that name CSS classes for communal and service menu backgrounds, in the form
 * IPageThemeService's class methods take.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Theme.Consts;

public static class ClassNames
{
    public const string CommunalDefaltBackground = "comunal-default-background";
    public const string CommunalActiveBackground = "communal-active-background";
    public const string ServiceMenuBackground = "service-menu-background";
}
