/*
 * Window key constants whose values equal their own names, such as MainWindow.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base.Consts
{
    public static class WinowKeys
    {
        public const string MainWindow = nameof(MainWindow);
        public const string AdvertisementPlayerWindow = nameof(AdvertisementPlayerWindow);
    }
}
