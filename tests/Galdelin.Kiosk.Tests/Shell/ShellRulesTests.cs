using System.Collections.Concurrent;
using System.ComponentModel;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins;
using Galdelin.Kiosk.App.BlazorApp.Components.Skins.Base;
using Galdelin.Kiosk.App.BlazorApp.Context;
using Galdelin.Kiosk.App.Middlewares;
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Consts;
using Galdelin.Kiosk.Controls.Inputs.Factory;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Interfaces.Skins;
using Galdelin.Kiosk.Interfaces.Skins.Event;
using Garvifen.BusinessObjects.CommunalProperties;
using Interfaces.Skins;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Shell;

public class ShellRulesTests
{
    [Fact]
    public void History_keeps_areas_apart_and_leaves_out_the_page_shown_again()
    {
        var router = new RouterContext(NullLogger<RouterContext>.Instance);
        router.Navigate("Communal/CommunalAccountEnter");
        router.Navigate("Communal/CommunalAccountEnter");
        router.Navigate("PhoneNumberVerification/PhoneEnter");
        router.Navigate("FullNameConfirm/EnterFullNamePage");
        router.Navigate("Summary/PaymentSummary", pushCurrentToHistory: false);

        Assert.Equal("/blazor/Communal/CommunalAccountEnter", router.GetLastPageHistoryWithSkipAreas("FullNameConfirm", "PhoneNumberVerification"));
        router.RemovePageHistoryAreas("PhoneNumberVerification", "Verification", "FullNameConfirm");
        Assert.Equal(("/blazor/Communal/CommunalAccountEnter", "Communal"), router.PopPageFromHistory());
        Assert.Equal((null, null), router.PopPageFromHistory());

        router.NavigateBack();
        Assert.Equal("/blazor/Summary/PaymentSummary", router.CurrentPage);
        Assert.False(router.IsClearState);
        router.ResetState();
        Assert.True(router.IsClearState);
        Assert.Null(router.CurrentPage);
    }

    [Fact]
    public void Page_names_come_from_the_app_s_routes_and_become_addresses_under_blazor()
    {
        Assert.Contains("player", Pages.BlazorPages);
        Assert.Contains("PopupPages/ServiceQrPopup", Pages.BlazorPages);
        Assert.DoesNotContain("Nowhere/Page", Pages.BlazorPages);
        Assert.True(Pages.IsPopupPage("PopupPages/ServiceQrPopup"));
        Assert.False(Pages.IsPopupPage("UIStart"));
        Assert.Equal("/blazor/ServiceMenu/Main", Pages.GetUrlStr("/ServiceMenu/Main"));
        Assert.Equal("/blazor/UIStart", Pages.GetUrlStr("/blazor/UIStart"));
        Assert.Equal("http://localhost:5000/", Pages.GetUrlStr("http://localhost:5000/"));
        Assert.Equal("Common", Pages.GetArea("/blazor/UIStart"));
    }

    [Fact]
    public async Task Render_sync_context_reports_once_when_every_registered_component_has_rendered()
    {
        var context = new RenderSyncContext();
        int sync = 0, async = 0;
        context.OnAllSyncReady += () => sync++;
        context.OnAllAsyncReady += () => { async++; return Task.CompletedTask; };
        context.Register();
        context.Register();

        context.NotifySyncReady();
        await context.NotifyAsyncReady();
        Assert.Equal((0, 0), (sync, async));
        context.NotifySyncReady();
        await context.NotifyAsyncReady();
        context.NotifySyncReady();
        Assert.Equal((1, 1), (sync, async));

        // A popup resets it over the page: its round raises the popup's handler, not the page's again.
        context.Reset();
        int popup = 0;
        context.OnAllSyncReady += () => popup++;
        context.Register();
        context.NotifySyncReady();
        Assert.Equal((1, 1), (sync, popup));

        // A popup opened before the page has rendered: the page's handler waits for the next round.
        var early = new RenderSyncContext();
        int page = 0;
        early.OnAllAsyncReady += () => { page++; return Task.CompletedTask; };
        early.Register();
        early.Reset();
        early.Register();
        await early.NotifyAsyncReady();
        Assert.Equal(1, page);
    }

    [Fact]
    public void Light_theme_period_over_midnight_holds_the_night_and_switches_at_its_ends()
    {
        var period = new LightThemePeriod(TimeSpan.FromHours(22), TimeSpan.FromHours(6));

        Assert.True(period.Contains(new DateTime(2026, 1, 1, 23, 30, 0)));
        Assert.True(period.Contains(new DateTime(2026, 1, 2, 5, 59, 0)));
        Assert.False(period.Contains(new DateTime(2026, 1, 2, 6, 0, 0)));
        Assert.Equal(new DateTime(2026, 1, 2, 6, 0, 0), period.GetNextBoundary(new DateTime(2026, 1, 1, 23, 30, 0)));
        Assert.Equal(new DateTime(2026, 1, 2, 22, 0, 0), period.GetNextBoundary(new DateTime(2026, 1, 2, 6, 0, 0)));
    }

    [Theory]
    [InlineData("/", 302, "/blazor/Main")]
    [InlineData("/blazor/Missing", 302, "/blazor/Main")]
    [InlineData("/blazor/img/missing.png", 404, null)]
    public async Task Root_redirect_sends_the_root_and_unknown_pages_to_the_skin_s_start_page(string path, int status, string location)
    {
        var middleware = new RootRedirectMiddleware(NullLogger<RootRedirectMiddleware>.Instance,
            context => { context.Response.StatusCode = 404; return Task.CompletedTask; });
        var context = new DefaultHttpContext();
        context.Request.Path = path;

        await middleware.InvokeAsync(context, new SkinDataProvider(new OneSkin()));

        Assert.Equal(status, context.Response.StatusCode);
        Assert.Equal(location, context.Response.Headers.Location.FirstOrDefault());
    }

    [Fact]
    public void Input_settings_come_from_the_service_s_parameter_of_that_input()
    {
        var phone = new ClienveldeNixParam { Id = 1, Name = "Phone" };
        ((Galdelin.Kiosk.Common.ITreeItem<int>)phone).ChildItems =
        [
            new ClienveldeNixParam { Id = 2, ParentId = 1, Name = "Mask", StringValue = "+38 (000) 000 00 00" },
            new ClienveldeNixParam { Id = 3, ParentId = 1, Name = "MaxChars", NumberValue = 10 },
            new ClienveldeNixParam { Id = 4, ParentId = 1, Name = "AutoShift", StringValue = "1" },
            new ClienveldeNixParam { Id = 5, ParentId = 1, Name = "Codes", StringValue = "050, 067;073" },
            new ClienveldeNixParam { Id = 6, ParentId = 1, Name = "InputIcon", StringValue = "Person" },
        ];
        var parameters = new XmlServiceDictionary(NullLogger<XmlServiceDictionary>.Instance, null)
        {
            Data = new Dictionary<int, Galdelin.Kiosk.Common.Interfaces.ClientService.IClienveldeNixParam[]> { [7] = [phone] },
        };
        var factory = new InputFactory(parameters, null);

        var config = factory.GetInputConfig("Phone", 7);
        var missing = factory.GetInputConfig("IBAN", 7);

        Assert.Equal(("+38 (000) 000 00 00", 10, true, InputIcon.Person), (config.Mask, config.MaxChars, config.AutoShift, config.InputIcon));
        Assert.Equal(["050", "067", "073"], config.Codes);
        Assert.Equal((null, null, false, null), (missing.Mask, missing.MaxChars, missing.AutoShift, missing.Codes));
    }

    private sealed class OneSkin : SkinBase, ISkinManager
    {
        public override string Name => "One";
        protected override string SkinCssClass => "one";
        public override string UiStartPage => "/Main";

        public ISkin ActiveSkin => this;
        public string SkinCssClasses => CssClasses;
        public ConcurrentDictionary<string, ISkin> AvailableSkins { get; } = new();
        public event Func<SkinChangedEventArgs, Task> SkinChanged { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public Task<bool> ChangeAndSaveSkinAsync(string skinName) => Task.FromResult(false);
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
