/*
 * Button for one service row. It renders a GenericServiceItem's name, description and price, and
 * uses BaseButton's click parameters.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards.NumSelect;

public partial class GenericServiceItemComponent : BaseButton
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Parameter]
    public GenericServiceItem Data { get; set; }

    /// <summary>
    /// The uid is passed as both key and fallback, so an untranslated uid yields itself.
    /// </summary>
    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }
}
