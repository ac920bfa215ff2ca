/*
 * Gives the default, start and UI start page names as strings.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces
{
    public interface IPageProvider
    {
        public string DefaultPage { get; }
        public string StartPage { get; }
        public string UiStartPage { get; }
    }
}
