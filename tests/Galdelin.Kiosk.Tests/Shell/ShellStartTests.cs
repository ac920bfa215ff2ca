/*
 * Resolves the shell's services from the host that Program.BuildApp builds, without starting it,
 * and checks them through their interfaces. The router test checks the navigation events sent to
 * subscribers and the parameters kept when going back. The two converter tests turn receipt XML
 * and terms XAML into HTML. The shutdown tests check that the coordinator runs its close, fallback
 * and stop at most once each, and that a fallback and a stop shut each other out.
 */
using System.Xml;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.Common.Interfaces.Providers;
using Galdelin.Kiosk.Controls;
using Galdelin.Kiosk.Controls.Context.Data;
using Galdelin.Kiosk.Controls.Context.Data.EventArgs.Router;
using Galdelin.Kiosk.Controls.Converters;

namespace Galdelin.Kiosk.Tests.Shell;

/// <summary>The shell's services as the program's start registers them (host without a window).</summary>
[Collection("Shell host")]
public class ShellStartTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test builds its own host on a fresh root
    /// and free URL, and Dispose frees it.
    /// </summary>
    private readonly WebApplication _app = Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));

    public void Dispose() => ((IDisposable)_app).Dispose();

    [Fact]
    public void Router_context_sends_the_pages_to_the_browser_and_goes_back_with_their_parameters()
    {
        var router = _app.Services.GetRequiredService<IRouterContext>();
        var sent = new List<NextArgs>();
        // Each navigation, going back included, reaches subscribers as a NextArgs carrying the
        // full URL and the reload flag.
        router.Subscribe(sent.Add);
        var serviceParams = new PageParams();

        router.Navigate("Communal/CommunalAccountEnter", pageParams: serviceParams);
        router.Navigate("PhoneNumberVerification/PhoneEnter", reloadPage: true);
        // Going back returns to the Communal page with the PageParams it was shown with, and the
        // flag passed here is stored on them.
        router.NavigateBack(needCloseDialogWindow: false);

        Assert.Equal(
            ["/blazor/Communal/CommunalAccountEnter", "/blazor/PhoneNumberVerification/PhoneEnter", "/blazor/Communal/CommunalAccountEnter"],
            sent.Select(x => x.Url));
        Assert.True(sent[1].ReloadPage);
        Assert.Same(serviceParams, router.PageParams);
        Assert.False(router.PageParams.NeedCloseDialogWindow);
        // PreviousPage is the page left by going back, and history is empty afterwards because the
        // back step popped its only entry.
        Assert.Equal("/blazor/PhoneNumberVerification/PhoneEnter", router.PreviousPage);
        Assert.True(router.IsBlazorPage);
        Assert.Equal((null, null), router.PopPageFromHistory());
    }

    [Fact]
    public void Receipt_converter_shows_a_receipt_as_the_printer_prints_it_and_refuses_broken_xml()
    {
        var converter = _app.Services.GetRequiredService<IXmlToHtmlConverter>();
        const string receipt = "<check><font align=\"center\" size=\"2\"><b>KIOSK 7</b></font>\n<br/>Sum &amp; fee: 10.00<qrcode>https://check.example/1</qrcode><cut_paper>hidden</cut_paper></check>";

        string html = converter.Convert(receipt, isReceipt: true);

        // A centred font of size 2 becomes a block span at 150%. The newline before the explicit
        // br adds a second br, escaped entities stay escaped, and the qrcode becomes an svg inside
        // a receipt-qr div.
        Assert.StartsWith("<div class=\"receipt\"><span style=\"display:block;text-align:center;font-size:150%;\"><b>KIOSK 7</b></span><br/><br/>Sum &amp; fee: 10.00<div class=\"receipt-qr\"><svg", html);
        // Text inside cut_paper is not shown.
        Assert.DoesNotContain("hidden", html);
        Assert.EndsWith("</div></div>", html);
        // An unclosed b element makes the receipt invalid XML, and the XmlException reaches the
        // caller.
        Assert.ThrowsAny<XmlException>(() => converter.Convert("<check><b>10.00</check>", true));
    }

    [Fact]
    public void Terms_converter_turns_the_flow_document_into_html_whose_links_the_terms_page_finds()
    {
        var converter = _app.Services.GetRequiredService<IXamlToHtmlConverter>();
        const string terms = "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph TextAlignment=\"Center\"><Bold>Offer</Bold><LineBreak/><Run Text=\"Support: \"/><Hyperlink NavigateUri=\"https://help.example\">https://help.example</Hyperlink></Paragraph></FlowDocument>";

        string html = converter.Convert(terms);

        // Paragraph alignment becomes an inline style, and Bold, LineBreak, Run and Hyperlink
        // become b, br, span and a, all inside a div.
        Assert.Equal("<div><p style=\"text-align:center;\"><b>Offer</b><br/><span>Support: </span><a href=\"https://help.example\">https://help.example</a></p></div>", html);
        // The link parser returns a fragment tree, so Flatten is needed to reach the url fragment
        // nested inside the paragraph.
        Assert.Contains(HtmlLinkParser.Parse(html).SelectMany(Flatten), f => f is LinkFragment { Type: "url", Value: "https://help.example" });
        // Text that is not XAML is HTML-escaped, with its newline turned into br.
        Assert.Equal("a &lt; b<br/>c", converter.Convert("a < b\nc"));
    }

    [Fact]
    public async Task Shutdown_coordinator_runs_the_fallback_once_when_the_window_never_stops_the_host_and_then_skips_the_stop()
    {
        var coordinator = _app.Services.GetRequiredService<IAppShutdownCoordinator>();
        int closes = 0, fallbacks = 0, stops = 0;

        coordinator.InitiateShutdown(() => closes++, () => fallbacks++, TimeSpan.FromMilliseconds(200));
        // The second call is ignored, so the close and the fallback each run once.
        coordinator.InitiateShutdown(() => closes++, () => fallbacks++, TimeSpan.FromMilliseconds(200));
        // The wait runs well past the 200 ms timeout, so the fallback has fired.
        await Task.Delay(1000);
        // Once the fallback has run, the stop delegate is skipped.
        await coordinator.ExecuteStopAsync(() => { stops++; return Task.CompletedTask; });

        Assert.Equal((1, 1, 0), (closes, fallbacks, stops));
    }

    [Fact]
    public async Task Shutdown_coordinator_stops_the_host_once_without_the_fallback_even_when_the_stop_fails()
    {
        var coordinator = _app.Services.GetRequiredService<IAppShutdownCoordinator>();
        int fallbacks = 0, stops = 0;

        coordinator.InitiateShutdown(() => { }, () => fallbacks++, TimeSpan.FromMilliseconds(200));
        // The stop's exception reaches the caller.
        await Assert.ThrowsAsync<TimeoutException>(() => coordinator.ExecuteStopAsync(() => { stops++; throw new TimeoutException(); }));
        // A second stop request does not call the delegate again, and the stop already started
        // keeps the fallback from running after the timeout.
        await coordinator.ExecuteStopAsync(() => { stops++; return Task.CompletedTask; });
        // This gives the 200 ms fallback timer time to fire if it were still armed.
        await Task.Delay(1000);

        Assert.Equal((0, 1), (fallbacks, stops));
    }

    /// <summary>
    /// A depth-first walk that yields each element before its children.
    /// </summary>
    private static IEnumerable<Fragment> Flatten(Fragment fragment) =>
        fragment is ElementFragment element ? element.Children.SelectMany(Flatten).Prepend(fragment) : [fragment];
}

/// <summary>
/// Tests in this collection do not run in parallel with other collections.
/// </summary>
[CollectionDefinition("Shell host", DisableParallelization = true)]
public class ShellHostCollection
{
}
