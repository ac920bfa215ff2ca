/*
 * Selectable value contract: a list of LiveValue items, the chosen item, an instant-select flag,
 * and display and description texts.
 */
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data
{
    public interface ISelectValue
    {
        List<LiveValue> ItemsList { get; set; }
        LiveValue SelectedItem { get; set; }
        bool InstantSelect { get; }
        string DisplayValue { get; set; }
        string HeaderDescription { get; set; }
        string DetailedDescription { get; set; }
    }
}
