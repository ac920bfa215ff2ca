/*
 * A select value that also reports live changes and carries a key and a filter.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data
{
    public interface ILiveValue : ISelectValue
    {
        event EventHandler LivePropertyChanged;
        string Key { get; }
        string Filter { get; }
    }
}
