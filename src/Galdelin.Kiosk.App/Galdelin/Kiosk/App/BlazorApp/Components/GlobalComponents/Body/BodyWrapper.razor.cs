/*
 * Wraps the routed page in a themed div and renders the app-wide overlays (on-screen keyboard,
 * global popup, validation screen, idle prompt) as siblings after the router, so they are present
 * on every page. It subscribes to the theme service's change event to rerender with the new body
 * class, and registers itself with the JS unload handler after the first render. The subscription
 * is removed in Dispose, and the JS handler is stopped in DisposeAsync.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Behaviors.Routers;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.AreYouHere;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.MessageBoxes.PopupComponent;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.PopupKeyboards;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Validation;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Body;

public class BodyWrapper : BaseComponent
{
    [Inject]
    public Common.Interfaces.Theme.IPageThemeService PageThemeService { get; set; }


    [Inject]
    public NavigationManager Nav { get; set; }

    private DotNetObjectReference<BodyWrapper> _unloadHandlerRef;

    protected override void OnInitialized()
    {
        // Paired with the unsubscribe in Dispose; without it the service's event would keep a
        // reference to this component and call into it after disposal.
        PageThemeService.OnChangeAsync += OnThemeChanged;

        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Running this only on the first render registers one .NET reference with
            // unloadHandler instead of creating a new one on every rerender.
            _unloadHandlerRef = DotNetObjectReference.Create(this);
            await InvokeJSVoidSafeAsync("unloadHandler.initialize", _unloadHandlerRef);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    public override async ValueTask DisposeAsync()
    {
        await InvokeJSVoidSafeAsync("unloadHandler.stop");
        _unloadHandlerRef?.Dispose();
        _unloadHandlerRef = null;

        await base.DisposeAsync();
    }

    private async Task OnThemeChanged()
    {
        // Only a rerender is needed, because BuildRenderTree reads BodyCssClass afresh each time.
        await InvokeOnUiAsync(StateHasChangedSafe);
    }

    public override void Dispose()
    {
        PageThemeService.OnChangeAsync -= OnThemeChanged;

        base.Dispose();
    }

    [JSInvokable]
    public async Task OnUnloaded()
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A theme change followed by a rerender swaps only this class attribute, and the child
        // components below keep their state.
        builder.AddAttribute(1, "class", CssHelper.Combine("body-wrapper", new[] { PageThemeService.BodyCssClass }));

        // The sequence numbers are fixed literals, so the diff keeps each overlay's identity
        // across rerenders. The router comes first and the overlays follow it in document order.
        builder.OpenComponent<Routes>(2);
        builder.CloseComponent();

        builder.OpenComponent<RouterListener>(3);
        builder.CloseComponent();

        builder.OpenComponent<PopupKeyboardWindow>(4);
        builder.CloseComponent();

        builder.OpenComponent<GlobalPopup>(5);
        builder.CloseComponent();

        builder.OpenComponent<ValidationScreen>(6);
        builder.CloseComponent();

        builder.OpenComponent<AreYouHereWindow>(7);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
