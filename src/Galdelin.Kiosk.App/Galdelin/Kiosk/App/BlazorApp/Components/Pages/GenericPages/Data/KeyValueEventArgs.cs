/*
 * Event data carrying the live value the user picked, set once in the constructor.
 */
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class KeyValueEventArgs : EventArgs
{
    public LiveValue SelectedLiveValue { get; }

    public KeyValueEventArgs(LiveValue selectedLiveValue)
    {
        SelectedLiveValue = selectedLiveValue;
    }
}
