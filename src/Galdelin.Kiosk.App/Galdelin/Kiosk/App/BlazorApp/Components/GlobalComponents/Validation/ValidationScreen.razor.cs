/*
 * Renders a full-screen overlay while validation is in progress. It shows either a default layout
 * with a heading, an advert, a progress bar and wait text, or content supplied through the
 * service. Visibility and content are not stored here; they are read from the injected
 * ValidationWindowService on every render. The service's OnShow and OnHide events only trigger a
 * re-render on the UI thread. The component subscribes in OnInitialized and unsubscribes in
 * Dispose.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.Ads;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Validation;

public class ValidationScreen : BaseComponent
{
    private const string CssScope = "b-3y47qstqc3";

    [Inject] private ValidationWindowService ValidationWindowService { get; set; } = null!;
    
    /// <summary>
    /// A single instance is cascaded under the name ComponentParams to everything inside the
    /// overlay, with NeedSyncContext turned off.
    /// </summary>
    private ComponentParams _componentParams = new()
    {
        NeedSyncContext = false,
    };

    /// <summary>
    /// This is null both when no ShowArgs are set and when the ShowArgs carry no Content; either
    /// case gives the default layout.
    /// </summary>
    protected RenderFragment OverrideContent => ValidationWindowService.ShowArgs?.Content;
    protected bool IsVisible => ValidationWindowService.IsVisible;
    
    /// <summary>
    /// This is getter-only with no initializer, so it is always false for this component.
    /// </summary>
    protected override bool NeedSyncContext { get; } 

    protected override void OnInitialized()
    {
        ValidationWindowService.OnShow += OnShow;
        ValidationWindowService.OnHide += OnHide;
        
        // If the service was already showing before this component subscribed, the missed OnShow
        // is replayed so that the overlay gets rendered.
        if (ValidationWindowService.ShowArgs != null)
        {
            OnShow(ValidationWindowService.ShowArgs);
        }
    }

    public override void Dispose()
    {
        // Unsubscribing keeps the service from calling into a disposed component.
        ValidationWindowService.OnShow -= OnShow;
        ValidationWindowService.OnHide -= OnHide;
    }

    public void OnShow(ShowArgs showArgs)
    {
        // The ShowArgs argument is not used; the next render reads the current state from the
        // service.
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    public void OnHide(HideArgs args)
    {
        InvokeOnUiAsync(StateHasChangedSafe);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, nothing is emitted at all, including the cascading value and the footer
        // clock.
        if (!IsVisible)
        {
            return;
        }

        builder.OpenComponent<CascadingValue<ComponentParams>>(0);
        builder.AddComponentParameter(1, "Value", _componentParams);
        builder.AddComponentParameter(2, "Name", "ComponentParams");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "overlay validation-container");
            content.AddAttribute(6, CssScope);

            content.OpenElement(7, "div");
            content.AddAttribute(8, CssScope);
            // Supplied content replaces the heading, advert, progress bar and wait text, but the
            // footer clock below is always kept.
            if (OverrideContent == null)
            {
                content.OpenElement(9, "h1");
                content.AddAttribute(10, "class", "validation-heading");
                content.AddAttribute(11, CssScope);
                content.OpenComponent<Translate>(12);
                content.AddComponentParameter(13, "Uid", 353);
                content.AddComponentParameter(14, "DefaultValue", "ПЕРЕВІРКА РЕКВІЗИТІВ");
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(15, "\n                    ");

                content.OpenComponent<AdBanner>(16);
                content.AddComponentParameter(17, "Place", AdPlace.Validation);
                content.AddComponentParameter(18, "CssClass", "validation-ad-banner");
                content.CloseComponent();
                content.AddMarkupContent(19, "\n                    ");

                content.OpenComponent<Progress>(20);
                content.CloseComponent();
                content.AddMarkupContent(21, "\n                    ");

                content.OpenElement(22, "p");
                content.AddAttribute(23, "class", "validation-text");
                content.AddAttribute(24, CssScope);
                content.OpenComponent<Translate>(25);
                content.AddComponentParameter(26, "Uid", 352);
                content.AddComponentParameter(27, "DefaultValue", "Зачекайте, будь ласка...");
                content.CloseComponent();
                content.CloseElement();
            }
            else
            {
                content.AddContent(28, OverrideContent);
            }
            content.CloseElement();
            content.AddMarkupContent(29, "\n            ");

            content.OpenComponent<FooterClock>(30);
            content.AddComponentParameter(31, "CssClass", "foter-clock-popup");
            content.CloseComponent();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
