using System.Diagnostics;
using Galdelin.Kiosk.App.BlazorApp.State.Implementations.Timeout;
using Galdelin.Kiosk.App.BlazorApp.State.Interfaces.UserActivity;
using Galdelin.Kiosk.Interfaces.DBus.Notifiers;
using Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.Extensions.Logging.Abstractions;

namespace Galdelin.Kiosk.Tests.Screens;

/// <summary>
/// A customer who leaves a service page alone, as the program's page timer runs it (the input
/// pages' 60 seconds, which no setting shortens): at half time the page asks "are you here?".
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class TimeoutFlowTests
{
    [Fact]
    public Task Idle_page_asks_are_you_here_stays_on_yes_and_goes_home_when_nobody_answers() => Task.Run(async () =>
    {
        await using var kiosk = await CatalogueAndCashFlowTests.StartAsync(validatorPort: null);
        await using Browser browser = await Browser.OpenAsync(kiosk.Url + "/");
        await browser.WaitForTextAsync("Communal", 120);
        await browser.TapUntilShownAsync("Mobile", "Service 25");
        await browser.TapUntilShownAsync("Service 1", "ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ");
        await browser.TypeAsync("050");
        await browser.WaitForTextAsync("+38 (050");

        // Half the page's minute without a touch: the question, counting down the other half.
        await browser.WaitForTextAsync("ВИ ЩЕ ТУТ?", 45);
        Assert.Contains("Новий клієнт", await browser.TextAsync());

        // "Yes": the question goes, the page keeps what was typed and its timer starts again.
        await browser.TapAsync("Так");
        var sinceYes = Stopwatch.StartNew();
        await browser.WaitForAsync("!document.querySelector('.are-you-here-container')", "the question closed", 10);
        Assert.Contains("+38 (050", await browser.TextAsync());

        // Nobody answers the next question: the kiosk goes home a full minute after the "yes".
        await browser.WaitForTextAsync("ВИ ЩЕ ТУТ?", 45);
        Assert.Contains("ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ", await browser.TextAsync());
        await browser.WaitForAsync("!document.body.innerText.includes('ВВЕДІТЬ НОМЕР ТЕЛЕФОНУ')"
            + " && document.body.innerText.includes('Communal') && !document.querySelector('.are-you-here-container')",
            "the catalogue again", 60);
        Assert.InRange(sinceYes.Elapsed.TotalSeconds, 55, 100);
        // The top tiles the back office left empty stay empty: not the dropped payment's service.
        await browser.WaitForAsync("[...document.querySelectorAll('.btn-top-service')].every(b => b.disabled && !b.innerText.trim())", "the empty top tiles", 10);
    });

    /// <summary>Reports a touch only when the test makes one.</summary>
    private class Touches : IUserActivityTracker
    {
        public DateTime LastActivity { get; private set; }
        public event Action<DateTime> OnActivity;
        public event Action OnTimeout { add { } remove { } }
        public void Touch() => OnActivity?.Invoke(LastActivity = DateTime.Now);
        public void Refresh() { }
        public void Dispose() { }
    }

    /// <summary>The clock is never changed.</summary>
    private class NoTimeChange : ITimeChangeNotifier
    {
        public event EventHandler TimeChanged { add { } remove { } }
    }

    [Fact]
    public async Task Page_timer_restarted_by_touches_and_then_stopped_reports_one_stop_and_no_timeout()
    {
        // Each touch before half time starts the page's count again; the page then stops it by hand.
        var touches = new Touches();
        using var timer = new PageTimeoutService(NullLogger<PopupTimeoutService>.Instance, touches, new NoTimeChange());
        int stops = 0, timeouts = 0;
        timer.OnStop += () => { Interlocked.Increment(ref stops); return Task.CompletedTask; };
        timer.OnTimeout += () => { Interlocked.Increment(ref timeouts); return Task.CompletedTask; };

        timer.Start(TimeSpan.FromSeconds(3));
        for (int i = 0; i < 3; i++)
        {
            await Task.Delay(300);
            touches.Touch();
        }
        await Task.Delay(300);
        timer.Stop();
        await Task.Delay(4000);

        Assert.Equal((1, 0), (stops, timeouts));
    }
}
