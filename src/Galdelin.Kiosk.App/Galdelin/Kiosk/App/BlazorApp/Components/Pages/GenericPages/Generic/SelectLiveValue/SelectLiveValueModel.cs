/*
 * Popup model that holds the input whose value is being picked and an async callback that takes
 * the chosen KeyValueEventArgs.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SelectLiveValue;

using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;

public class SelectLiveValueModel : BasePopupModel
{
    public ISelectValue Input { get; set; }

    public Func<KeyValueEventArgs, Task> ValueSelected { get; set; }

    public SelectLiveValueModel()
    {

    }
}
