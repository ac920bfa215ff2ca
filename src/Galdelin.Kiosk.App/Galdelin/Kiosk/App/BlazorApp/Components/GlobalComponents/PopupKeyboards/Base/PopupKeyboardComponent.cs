/*
 * Root of the popup keyboards. It supplies the UI manager used to close them and the language
 * context used to translate headers, turns NeedSyncContext off, and gives OnTimeout an empty
 * default.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.Base;

public class PopupKeyboardComponent : BaseComponent
{
    [Inject] protected IAppUIManager UIManager { get; set; }

    [Inject] public ILanguageContext LanguageContext { get; set; }

    #region Overrides of ComponentBase

    protected override bool NeedSyncContext => false;

    #endregion

    public virtual async Task OnTimeout()
    {
        await Task.CompletedTask;
    }
}
