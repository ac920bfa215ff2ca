using System.Net;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.LimitExceeded;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.MessageBoxInfo;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Popup;
using Interfaces.Skins;
using Interfaces.UI;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>The UI root and the screens' services as the program's start joins them (host without a window).</summary>
// Alone, in the certificate stores' collection: kiosk.db's key follows the process's certificate.
[Collection(Galdelin.Kiosk.Tests.Services.CertificateStoreCollection.Name)]
public class ScreensStartTests
{
    [Fact]
    public async Task Root_goes_to_the_start_page_whose_host_page_boots_the_blazor_circuit()
    {
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), url));
        await app.StartAsync();
        // The skin is saved in the settings, which stay under /opt/galdelin.kiosk: the test starts
        // from the default one and leaves it so.
        var skins = app.Services.GetRequiredService<ISkinManager>();
        Assert.True(await skins.ChangeAndSaveSkinAsync("Default"));
        try
        {
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

            HttpResponseMessage root = await client.GetAsync(url + "/");
            Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
            Assert.Equal("/blazor/UIStart", root.Headers.Location.OriginalString);

            string page = await client.GetStringAsync(url + "/blazor/UIStart");
            Assert.Contains("<base href=\"/blazor/\">", page);
            Assert.Contains("<!--Blazor:{\"type\":\"server\"", page);
            Assert.Contains("<script src=\"/blazor/_framework/blazor.server.js\" autostart=\"false\"></script>", page);
            Assert.Contains("Blazor.start()", await client.GetStringAsync(url + "/blazor/js/boot.js"));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(url + "/blazor/_framework/blazor.server.js")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(url + "/blazor/css/layouts/layouts.css")).StatusCode);

            // A page that does not exist goes back to the start page; a missing file keeps its 404.
            HttpResponseMessage noPage = await client.GetAsync(url + "/blazor/NoSuchPage");
            Assert.Equal(HttpStatusCode.Redirect, noPage.StatusCode);
            Assert.Equal("/blazor/UIStart", noPage.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(url + "/blazor/img/no-such.png")).StatusCode);

            // The start page is the active skin's: the cash desk skin has its own; an unknown skin
            // changes nothing.
            Assert.True(await skins.ChangeAndSaveSkinAsync("CashDeskQuavotra"));
            Assert.False(await skins.ChangeAndSaveSkinAsync("NoSuchSkin"));
            Assert.Equal("/blazor/CashDesk/UIStart", (await client.GetAsync(url + "/")).Headers.Location.OriginalString);
        }
        finally
        {
            await skins.ChangeAndSaveSkinAsync("Default");
            await app.StopAsync();
        }
    }

    [Fact]
    public async Task Message_boxes_replace_the_base_popup_and_overlays_stack_on_it()
    {
        WebApplication app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        await using var _ = app;
        var ui = app.Services.GetRequiredService<IUIManager>();
        var popups = app.Services.GetRequiredService<PopupService>();

        ui.ShowInfoMessageBox("Service unavailable", isErrorMessage: true);
        ui.ShowMessageBoxLimitExceeded(2500m);
        var limit = Assert.IsType<MessageBoxLimitExceededModel>(Assert.Single(popups.AllPopupModelsTopDown));
        Assert.Equal(2500m, limit.PayAmount);

        ui.ShowInfoMessageBox("Take your receipt", timeout: 5, isOverlay: true);
        ui.ShowInfoMessageBox("Insert a banknote", isOverlay: true);
        Assert.Equal(3, popups.AllPopupModelsTopDown.Count());
        var top = Assert.IsType<MessageBoxInfoModel>(popups.TopModel);
        Assert.Equal("Insert a banknote", top.Message);
        Assert.False(top.IsError);

        popups.CloseTopOverlay();
        Assert.Equal("Take your receipt", Assert.IsType<MessageBoxInfoModel>(popups.TopModel).Message);
        Assert.Same(limit, popups.Model);
    }
}
