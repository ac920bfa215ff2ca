/*
 * Renders a group of meters: a header translated from the model's DisplayValue key, and a
 * virtualized list in which every CounterInput gets its own CounterInputComponent. Counter edits
 * are handled per row, and this component re-renders the group only when the model reports a
 * ShowInput change. Each row forwards its OnChanged to this component's OnChanged.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UI;
using Interfaces.Languages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components.Counters;
public class CountersInputComponent : BaseComponent
{
    private const string CssScope = "b-cp99pse5bu";

    [Inject] public ILanguageContext LanguageContext { get; set; }

    [Inject] public IAppUIManager UIManager { get; set; }

    [Parameter] public CountersInput Input { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // The subscription is made once, and only when Input is present at initialization.
        if (Input != null)
        {
            Subscribe(Input, OnSourceUpdated);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    private void OnSourceUpdated(INotifyPropertyChanged source, PropertyChangedEventArgs args)
    {
        // nameof(CounterInput.ShowInput) resolves to the inherited ShowInput name, so this matches
        // the group's own ShowInput notification.
        if (args.PropertyName == nameof(CounterInput.ShowInput))
        {
            StateHasChangedOnUi();
        }
    }

    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }

    protected string? TranslateTag(int uid, string defaultValue = null)
    {
        return LanguageContext.Translate(uid, "Tag", defaultValue);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Input == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "grid-header");
        builder.AddAttribute(5, CssScope);
        // DisplayValue is used as the translation key, and TryTranslate passes it as its own
        // fallback.
        builder.AddContent(6, TryTranslate(Input.DisplayValue));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n\n        ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "grid-counters");
        builder.AddAttribute(10, CssScope);
        builder.OpenComponent<Virtualize<CounterInput>>(11);
        // Virtualize renders only the items in view; the List is passed through the ICollection
        // interface it implements.
        builder.AddComponentParameter(12, "Items", Input.Counters);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment<CounterInput>)RenderCounter);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private RenderFragment RenderCounter(CounterInput counter) => counterBuilder =>
    {
        counterBuilder.OpenComponent<CounterInputComponent>(0);
        counterBuilder.AddComponentParameter(1, "Data", counter);
        counterBuilder.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, OnChanged));
        // Keying by the counter instance makes the diff keep each row component attached to the
        // same model object when the list changes.
        counterBuilder.SetKey(counter);
        counterBuilder.CloseComponent();
    };
}
