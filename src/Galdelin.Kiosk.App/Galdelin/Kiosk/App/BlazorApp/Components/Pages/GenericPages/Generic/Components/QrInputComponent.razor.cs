/*
 * Shows a QR code for Input.Value beside a logo panel with an optional image and a translated
 * caption, plus a translated title. When the Input carries a LogoMultimediaId, the logo Content is
 * fetched asynchronously through ContentRepository during initialization. Blazor renders once
 * before that await completes, so the image appears only on a later render. A property-change
 * subscription on the Input re-renders the component only when ShowInput changes.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Interfaces.Languages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Inputs;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.QRCode;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Services;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.GenericPages.Generic.Components;

public class QrInputComponent : BaseComponent
{
    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Inject]
    public ContentRepository ContentRepository { get; set; }

    [Parameter]
    public QrInput Input { get; set; }

    /// <summary>
    /// Stays null when no logo id is set or before the fetch completes; rendering checks it before
    /// emitting the image.
    /// </summary>
    protected Content Content { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        if (Input != null)
        {
            // Subscribes once, to the Input present at initialization.
            Subscribe(Input, OnSourceUpdated);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (Input != null)
        {
            if (Input.LogoMultimediaId.HasValue)
            {
                var content = await ContentRepository.GetByIdAsync(Input.LogoMultimediaId.Value, Token);
                // The fetch result is stored as is; a null result leaves the logo image out while
                // the caption still renders.
                Content = content;
            }
        }
    }

    private void OnSourceUpdated(INotifyPropertyChanged source, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Other property changes, such as a new Value, do not trigger a re-render through this
        // handler.
        if (args.PropertyName == "ShowInput")
        {
            StateHasChangedOnUi();
        }
    }

    protected string TryTranslate(string uid)
    {
        // Passes uid as both arguments of Translate.
        return LanguageContext.Translate(uid, uid);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Input == null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-container");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "logo-panel");
        if (Content != null)
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", Content.Path);
            builder.AddAttribute(8, "width", "75");
            builder.AddAttribute(9, "height", "75");
            builder.CloseElement();
        }
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "value-text input-title");
        builder.AddContent(14, TryTranslate(Input.LogoText));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "\n\n        ");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "value-text input-title");
        builder.AddContent(19, TryTranslate(Input.DisplayValue));
        builder.CloseElement();

        builder.AddMarkupContent(20, "\n        ");

        builder.OpenComponent<QrCode>(21);
        builder.AddComponentParameter(22, "CssClass", "value-image");
        builder.AddComponentParameter(23, "Value", Input.Value);
        // Size is never below 150: a Width of 100 gives 150, and a Width of 200 gives 200.
        builder.AddComponentParameter(24, "Size", Math.Max(Input.Width, 150));
        // Colors come from CSS custom properties, so the page stylesheet decides the QR colors.
        builder.AddComponentParameter(25, "DarkColor", "var(--page-qr-color)");
        builder.AddComponentParameter(26, "LightColor", "var(--page-qr-background-color)");
        builder.CloseComponent();

        builder.CloseElement();
    }

}
