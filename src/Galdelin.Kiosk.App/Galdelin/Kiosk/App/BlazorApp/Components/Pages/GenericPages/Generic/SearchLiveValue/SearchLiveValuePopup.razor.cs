/*
 * Lists the choices six to a page and narrows them as text is typed on the on-screen keyboard.
 * Each change to the search text builds a new PagingItems from the full ItemsList, so filters
 * never stack. Picking a value closes the dialog and then calls ValueSelected. Back reopens the
 * full-list popup, and a timeout loads the default page.
 */
using Garvifen.BusinessObjects.GenericPageProperties;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Interfaces.Languages;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.Search;
using Galdelin.Kiosk.App.BlazorApp.Components.Inputs.RegexInputs.TextBoxes;
using Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.Inputs;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SearchLiveValue;

public partial class SearchLiveValuePopup : PopupBase<SearchLiveValueModel>
{
    /// <summary>
    /// Page size given to every PagingItems built here; the markup shows this many buttons between
    /// the two arrow buttons.
    /// </summary>
    private const int ItemsOnPage = 6;

    [Inject] public ILanguageContext LanguageContext { get; set; }
    public PagingItems<LiveValueData> PagingItems { get; set; }
    [Inject] public IInputMediator InputMediator { get; set; }
    protected ExtTextBox Input { get; set; }


    protected override void OnInitialized()
    {
        Logger.LogInformation(
            $"Відображення вікна пошуку SearchLiveValue: {Model?.Input?.DisplayValue}, {Model?.Input?.HeaderDescription}, {Model?.Input?.DetailedDescription}.");
        base.OnInitialized();
        // PagingItems must exist before the first render, because the markup reads CanPrevious and
        // CanNext on it.
        InitPage();
    }
    protected void InitPage()
    {
        // If the input or its list is null, items is null and is passed to PagingItems as it is.
        var items = Model.Input?.ItemsList?.Select(x => new LiveValueData { LiveValue = x });
        PagingItems = new PagingItems<LiveValueData>(items, ItemsOnPage, this);
    }
    private Task SearchTextChangedAsync(string args)
    {
        return Search();
    }
    private Task Search()
    {
        try
        {
            var searchKey = Input.Text;
            // An empty box restores the unfiltered list, the same one InitPage builds.
            if (string.IsNullOrEmpty(searchKey))
            {
                var listEmpty = Model.Input?.ItemsList?.Select(x => new LiveValueData { LiveValue = x });
                PagingItems = new PagingItems<LiveValueData>(listEmpty, ItemsOnPage, this);

                return Task.CompletedTask;
            }

            // The match is a case-insensitive substring test on Val. For example, typing "ab"
            // keeps "Cabin" and "LAB" but drops "Bay".
            var list = Model.Input?.ItemsList?.Where(x =>
                    x.Val.IndexOf(searchKey, StringComparison.InvariantCultureIgnoreCase) >= 0)
                .Select(x => new LiveValueData { LiveValue = x });

            PagingItems = new PagingItems<LiveValueData>(list, ItemsOnPage, this);
        }
        catch (Exception ex)
        {
            // After a failure PagingItems keeps its previous value, so the page already on screen
            // stays shown.
            Logger.Error(ex);
        }

        return Task.CompletedTask;
    }

    private async Task OnSelectValue(LiveValue? liveValue)
    {
        try
        {
            if (liveValue == null || Model == null)
                return;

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

    public async Task OnBack()
    {
        // This reopens the full list with the same input and callback, so the caller can still get
        // a value after leaving the search.
        UIManager.ShowSelectLiveValuePopup(Model.Input, Model.ValueSelected, 60);
    }

    protected string TryTranslate(int uid, string defaultValue)
    {
        // Supplies the search box's cue text in the current language, falling back to the given
        // default.
        return LanguageContext.TranslateWithDefault(uid, defaultValue);
    }
}
