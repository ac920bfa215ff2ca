/*
 * Renders a titled button whose text is the SelectInput's current Value. Pressing it hands the
 * Input to the parent through OnShowSelectPopupClick, so the parent opens and fills the selection
 * list, and this component never changes Value itself. A subscription on the Input re-renders the
 * component when ShowInput changes.
 */
using System.ComponentModel;
using System.Threading.Tasks;

using Interfaces.Languages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class SelectInputComponent : BaseComponent
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Parameter]
    public SelectInput Input { get; set; }

    [Parameter]
    public EventCallback<SelectInput> OnShowSelectPopupClick { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        if (Input != null)
        {
            Subscribe(Input, OnSourceUpdated);
        }
    }

    private void OnSourceUpdated(INotifyPropertyChanged source, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Only ShowInput changes cause a re-render here; a new Value shows only once something
        // else re-renders the component.
        if (args.PropertyName == "ShowInput")
        {
            StateHasChangedOnUi();
        }
    }

    protected string TryTranslate(string uid)
    {
        return LanguageContext.Translate(uid, uid);
    }

    protected async Task OnSelectClick()
    {
        // Does nothing when the parent supplied no callback, so a button without a handler is
        // inert.
        if (OnShowSelectPopupClick.HasDelegate)
        {
            await OnShowSelectPopupClick.InvokeAsync(Input);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Input == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-item-block");

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "input-title");
        builder.AddContent(6, TryTranslate(Input.DisplayValue));
        builder.CloseElement();

        builder.AddMarkupContent(7, "\n        ");

        builder.OpenComponent<MainButton>(8);
        builder.AddComponentParameter(9, "OnClickAction", EventCallback.Factory.Create(this, OnSelectClick));
        // The fixed button classes come first and the component's CssClass is appended after a
        // space; a null CssClass leaves only the fixed classes.
        builder.AddComponentParameter(10, "CssClass", "btn-base btn-page-size btn-secondary-2-border truncate " + CssClass);
        builder.AddComponentParameter(11, "Disabled", Input.IsReadonly);
        builder.AddComponentParameter(12, "Text", Input.Value);
        builder.CloseComponent();

        builder.CloseElement();
    }

}
