/*
 * Shows every choice for the model's input and turns a tap into a selection. A tap closes the
 * dialog first, then passes the value to the model's ValueSelected callback inside
 * KeyValueEventArgs. The search button swaps this popup for the paged search popup with the same
 * input and callback. A timeout runs the base handling and then loads the default page.
 */
using Garvifen.BusinessObjects.GenericPageProperties;
using Microsoft.Extensions.Logging;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SelectLiveValue;

public partial class SelectLiveValuePopup : PopupBase<SelectLiveValueModel>
{
    protected override void OnInitialized()
    {
        Logger.LogInformation(
            $"Відображення вікна пошуку LiveValue: {Model?.Input?.DisplayValue}, {Model?.Input?.HeaderDescription}, {Model?.Input?.DetailedDescription}.");
        base.OnInitialized();
    }


    private async Task OnSearch()
    {
        // The same input and callback are passed on, so a value picked while searching still
        // reaches this popup's caller.
        UIManager.ShowSearchLiveValuePopup(Model.Input, Model.ValueSelected, 60);
    }

    private async Task OnSelectValue(LiveValue? liveValue)
    {
        try
        {
            // A null value or a missing model ends the tap quietly and leaves the dialog open.
            if (liveValue == null || Model == null)
                return;

            // The dialog is closed before the callback is awaited, so it is already gone if the
            // callback throws; that error is only logged.
            UIManager.CloseDialogWindow(true);

            await Model.ValueSelected.InvokeNullable(new KeyValueEventArgs(liveValue));
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Error in OnSelectValue");
        }
    }


    public override async Task OnTimeout()
    {
        await base.OnTimeout();
        UIManager.LoadDefaultPage();
    }
}
