/*
 * Carries the choices to search and the callback that receives the value the user picks.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SearchLiveValue;

public class SearchLiveValueModel : BasePopupModel
{
    public ISelectValue Input { get; set; }
    public Func<KeyValueEventArgs, Task> ValueSelected { get; set; }
}
