/*
 * Renders a span whose text comes from the language context. A non-empty Message is translated as
 * its own key; otherwise a uid and a default are resolved, preferring an override entry from the
 * page parameters. The text is recomputed on every parameter set and whenever the language context
 * raises LanguageChanged. The component subscribes to that event on init and unsubscribes in
 * Dispose. An optional FormatParam is applied with ToStringHelper.Culture. The result is emitted
 * either as escaped text or as raw markup.
 */
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Galdelin.Kiosk.CommonExtentions.Format;
using Galdelin.Kiosk.Data.BusinessObjects;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using System;
using Microsoft.AspNetCore.Components.Rendering;
using MarkupString = Microsoft.AspNetCore.Components.MarkupString;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;

public class Translate : ComponentBase, IDisposable
{
    [Inject]
    private ILanguageContext LanguageContext { get; set; } = default!;

    [Inject]
    private IAppUIManager UIManager { get; set; } = default!;

    [Parameter]
    public int Uid { get; set; }

    [Parameter]
    public int? UidOverride { get; set; }

    [Parameter]
    public string? UidOverridKey { get; set; }

    [Parameter]
    public string DefaultValue { get; set; } = default!;

    [Parameter]
    public object? FormatParam { get; set; }

    [Parameter]
    public string? CssClass { get; set; }

    [Parameter]
    public bool UseMarkupString { get; set; } = false;

    [Parameter]
    public string? Message { get; set; }


    [Parameter]
    public string? PropertyName { get; set; }

    protected string Value { get; set; } = default!;

    private const string DefaultPropertyName = "Text";

    /// <summary>
    /// Finds the override entry for UidOverridKey in UIManager.PageParams.OverrideUids. It yields
    /// null when the key is empty, when the params or dictionary are missing, or when the key is
    /// absent. It is re-read on every access, so later changes to the page params are picked up.
    /// </summary>
    private OverrideUid? OverrideUidFromDictionary
    {
        get
        {
            if (string.IsNullOrEmpty(UidOverridKey) || UIManager.PageParams?.OverrideUids == null)
            {
                return null;
            }

            return UIManager.PageParams.OverrideUids.TryGetValue(UidOverridKey, out var overrides) ? overrides : null;
        }
    }


    /// <summary>
    /// The fallback is used only when there is no entry at all; once an entry exists, the
    /// selector's result is returned as is.
    /// </summary>
    private T GetOverrideValue<T>(OverrideUid? overrideUid, Func<OverrideUid, T> selector, T fallback)
    {
        return overrideUid == null ? fallback : selector(overrideUid);
    }

    protected int? UidOverrideValue => GetUidOverrideValue(OverrideUidFromDictionary);

    /// <summary>
    /// The dictionary entry's Uid takes precedence over the UidOverride parameter.
    /// </summary>
    protected int? GetUidOverrideValue(OverrideUid? overrideUid)
    {
        return GetOverrideValue(overrideUid, o => o.Uid, UidOverride);
    }

    protected int UidValue => GetUidValue(OverrideUidFromDictionary);

    /// <summary>
    /// Example: with no entry, UidOverride null and Uid 5 the result is 5; with UidOverride 7 it is
    /// 7; with an entry, the entry's value is used.
    /// </summary>
    protected int GetUidValue(OverrideUid? overrideUid)
    {
        return GetUidOverrideValue(overrideUid) ?? Uid;
    }

    protected string Default => GetDefault(OverrideUidFromDictionary);

    /// <summary>
    /// Whenever an override entry exists, its Default replaces the DefaultValue parameter.
    /// </summary>
    protected string GetDefault(OverrideUid? overrideUid)
    {
        return GetOverrideValue(overrideUid, o => o.Default, DefaultValue)!;
    }

    protected override void OnInitialized()
    {
        // This is paired with the unsubscribe in Dispose, so a disposed component stops reacting
        // to language changes.
        LanguageContext.LanguageChanged += OnLanguageChanged;
    }

    protected override void OnParametersSet()
    {
        // Recomputing here makes new Uid, Message or FormatParam values show on the same render.
        TranslateUid();
        base.OnParametersSet();
    }

    public void Dispose()
    {
        LanguageContext.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Value is recomputed before the render is queued, so the render sees the new language. The
    /// render goes through InvokeAsync because the event may be raised off the renderer's context.
    /// The returned task is not awaited.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        TranslateUid();
        InvokeAsync(StateHasChanged);
    }

    protected void TranslateUid()
    {
        string result = string.Empty;
        // The entry is read once, so the uid and the default both come from the same lookup.
        OverrideUid? overrideUid = OverrideUidFromDictionary;


        if (!string.IsNullOrEmpty(Message))
        {
            // Message serves as both key and default, so an untranslated message is shown
            // verbatim.
            result = LanguageContext.Translate(Message, Message);
        }
        else
        {
            result = LanguageContext.TranslateWithDefault(GetUidValue(overrideUid), PropertyName ?? DefaultPropertyName, GetDefault(overrideUid));
        }

        if (FormatParam != null)
        {
            // FormatParam fills the {0} placeholder. For example, "Left {0}" with 3 gives "Left
            // 3". Braces in the translated text that are not valid placeholders make string.Format
            // throw a FormatException.
            result = string.Format(ToStringHelper.Culture, result, FormatParam);
        }

        Value = result;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", CssHelper.Combine("translate-text", CssClass));
        // MarkupString inserts Value as HTML without escaping; the other branch renders it as
        // escaped text.
        if (this.UseMarkupString)
        {
            __builder.AddContent(2, (MarkupString)this.Value);
        }
        else
        {
            __builder.AddContent(3, (object)this.Value);
        }
        __builder.CloseElement();
    }
}
