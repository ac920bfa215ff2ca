/*
 * Wraps a LiveValue so it can be one item in a page of PagingItems.
 */
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SearchLiveValue;

public class LiveValueData
{
    public LiveValue LiveValue { get; set; }
    public string Value { get; set; }
}
