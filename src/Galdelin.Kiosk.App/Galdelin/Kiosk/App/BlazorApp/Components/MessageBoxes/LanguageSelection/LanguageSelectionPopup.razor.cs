/*
 * Language picker. It starts from the default language button list, drops the cultures the
 * language context marks as disabled, and renders one button for each remaining entry. Picking a
 * language logs the change through MediatR before switching culture, then closes the dialog.
 */
namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.LanguageSelection;

using System.Collections.Generic;
using System.Linq;
using Buttons.Language;
using GlobalComponents.Translator;
using Base;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using global::Interfaces.Languages;
using global::MediatR;
using Microsoft.AspNetCore.Components;

public class LanguageSelectionModel : BasePopupModel;

public partial class LanguageSelectionPopup
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Inject]
    private IMediator Mediator { get; set; }

    /// <summary>
    /// Filled at construction, then replaced in OnInitialized by the filtered list, because
    /// injected properties such as LanguageContext are only set by that point.
    /// </summary>
    private List<LanguageItem> _languages = LanguageFactory.CreateDefaultLanguagesBtns();

    protected override void OnInitialized()
    {
        _languages = _languages.Where(x => !LanguageContext.DisabledLanguages.Contains(x.CultureName)).ToList();

        base.OnInitialized();
    }

    private async Task OnSelectLanguage(LanguageItem language)
    {
        // A null item skips the log entry and the culture change, but the dialog still closes.
        if (language != null)
        {
            // The log is sent before ChangeLanguage, so the entry is written even if switching
            // culture then fails.
            await Mediator.Send(new AddEventLog(EventSource.Blazor, EventCode.ExternalProcessingEvent, 
                $"Мова змінена на: {language.CultureName}", false));
            LanguageContext.ChangeLanguage(language.CultureName);
        }

        UIManager.CloseDialogWindow(true);
    }

    private void Close()
    {
        // The returned task is not awaited, so the navigation below can run before the OnClose
        // callback finishes.
        Model.OnClose.InvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(true);
        }
    }

    private void Ok()
    {
        Model.OnOk.InvokeAsync();

        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
        }
        else
        {
            UIManager.CloseDialogWindow(true);
        }
    }

    /// <summary>
    /// With ReturnToDefaultPage set, the default page is loaded instead of running the base timeout
    /// handling.
    /// </summary>
    public override Task OnTimeout()
    {
        if (Model.ReturnToDefaultPage)
        {
            UIManager.LoadDefaultPage();
            return Task.CompletedTask;
        }

        return base.OnTimeout();
    }
}
