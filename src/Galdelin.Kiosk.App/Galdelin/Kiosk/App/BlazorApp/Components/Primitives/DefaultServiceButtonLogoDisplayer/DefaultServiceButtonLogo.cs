/*
 * Shows a service's logo image, or a colored tile with the service name when there is no URL or
 * the image fails to load. LogoUrl prefers the ImageUrl parameter over ServiceData.ImageUrl. A
 * failed load sets ImageAvailable to false through the img onerror callback. OnParametersSet sets
 * the flag back to true whenever the service or its URL changes, so each new image gets its own
 * try. The component subscribes to language changes in OnInitialized and unsubscribes in Dispose.
 */
using System;

using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

using Interfaces.Languages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ErrorEventArgs = Microsoft.AspNetCore.Components.Web.ErrorEventArgs;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives.DefaultServiceButtonLogoDisplayer;

public class DefaultServiceButtonLogo : BaseComponent
{
    private IClientService _lastServiceData;
    private string _lastLogoUrl;
    private bool ImageAvailable = true;

    [Inject]
    public ILanguageContext LanguageContext { get; set; }

    [Parameter]
    public IClientService ServiceData { get; set; }

    [Parameter]
    public string ImageUrl { get; set; }

    [Parameter]
    public string ImageClass { get; set; } = "service-logo";

    [Parameter]
    public string DefaultImageClass { get; set; }

    private string LogoUrl => ImageUrl ?? ServiceData?.ImageUrl;

    private string ButtonText => ServiceData?.Name;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        LanguageContext.LanguageChanged += OnLanguageChanged;
    }

    public override void Dispose()
    {
        LanguageContext.LanguageChanged -= OnLanguageChanged;

        base.Dispose();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // Reference comparison notices a different service object; the URL comparison also catches
        // a changed ImageUrl for the same service.
        if (!ReferenceEquals(_lastServiceData, ServiceData) || _lastLogoUrl != LogoUrl)
        {
            _lastServiceData = ServiceData;
            _lastLogoUrl = LogoUrl;

            ImageAvailable = true;
        }
    }

    private int ServId => ServiceData?.Id ?? 0;

    private void HandleImageError(ErrorEventArgs args)
    {
        ImageAvailable = false;
        StateHasChanged();
    }

    public string GetBackground()
    {
        // The Id picks one of twelve background classes. For example, Id 25 gives btn-bg-1; with
        // no ServiceData, ServId is 0 and gives btn-bg-0.
        return $"btn-bg-{ServId % 12}";
    }

    private void OnLanguageChanged(object sender, EventArgs e)
    {
        // InvokeAsync runs StateHasChanged on the component's dispatcher, since the event may be
        // raised outside the rendering context. The re-render reads ButtonText again.
        InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The tile replaces the image both when there is no URL and after an error.
        if (string.IsNullOrEmpty(LogoUrl) || !ImageAvailable)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", CssHelper.Combine("default-service-img-container", DefaultImageClass, GetBackground()));
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "default-service-img-container-text");
            __builder.AddContent(4, ButtonText);
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(5, "img");
        __builder.AddAttribute(6, "src", LogoUrl);
        __builder.AddAttribute(7, "alt", ServiceData?.Name);
        __builder.AddAttribute(8, "draggable", "false");
        __builder.AddAttribute(9, "class", ImageClass);
        __builder.AddAttribute(10, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, HandleImageError));
        __builder.CloseElement();
    }
}
