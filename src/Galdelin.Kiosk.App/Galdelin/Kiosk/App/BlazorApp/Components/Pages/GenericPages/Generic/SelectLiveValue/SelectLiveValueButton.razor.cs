/*
 * Renders one LiveValue as a select button whose label is the translation of its Val. It forwards
 * the base button's click action, CSS class, Disabled and Command to an inner MainButton. Nothing
 * is rendered while Data is null.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Data;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.SelectLiveValue;

public class SelectLiveValueButton : Buttons.BaseButton
{
    #region Inject

    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    #endregion Inject

    #region Parameters

    [Parameter]
    public LiveValue Data { get; set; }

    #endregion Parameters

    protected string TryTranslate(string uid)
    {
        // The uid serves as both the key and the fallback, so a value with no translation shows as
        // the raw uid.
        return LanguageContext.Translate(uid, uid);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Data is null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "root");
        builder.AddAttribute(2, "b-zgmhopw2bd");

        builder.OpenComponent<Buttons.MainButton>(3);
        builder.AddComponentParameter(4, "OnClickAction", EventCallback.Factory.Create(this, OnClickAction));
        // The caller's CssClass is appended to the fixed select-value classes.
        builder.AddComponentParameter(5, "CssClass", CssHelper.Combine("btn-base btn-select-value", new[] { CssClass }));
        builder.AddComponentParameter(6, "Disabled", Disabled);
        builder.AddComponentParameter(7, "Command", Command);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddContent(9, TryTranslate(Data.Val));
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
