using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Data.Repository.Ad;
using Galdelin.KioskConsts.PathData;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

[Collection("ServiceMenuAndCashDeskScreens")]
public class AdPlayerTests
{
    // A 1x1 PNG: the player shows images by their extension, each for its display duration.
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    [Fact]
    public async Task Player_page_plays_the_playlist_in_turn_and_leaves_out_a_file_that_is_missing()
    {
        string root = TestPaths.NewRoot();
        string url = TestPaths.FreeUrl();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, url));
        await app.StartAsync();
        try
        {
            string first = $"first-{Guid.NewGuid():N}.png", second = $"second-{Guid.NewGuid():N}.png";
            File.WriteAllBytes(Path.Combine(PathHelper.MediaPath, first), Png);
            File.WriteAllBytes(Path.Combine(PathHelper.MediaPath, second), Png);
            using (IServiceScope scope = app.Services.CreateScope())
                scope.ServiceProvider.GetRequiredService<PlayListRepository>().UpdatePlayList(
                [
                    new Playlist { Id = 1, FileName = first, ImageDisplayDuration = 1, SortOrder = 1 },
                    new Playlist { Id = 2, FileName = "missing.mp4", SortOrder = 2 },
                    new Playlist { Id = 3, FileName = second, ImageDisplayDuration = 1, SortOrder = 3 },
                ]);

            await using Browser browser = await Browser.OpenAsync(url + "/blazor/player");
            // The browser's first document is the blank one it opens with: the record starts once
            // the player shows its first item.
            await browser.WaitForAsync("!!document.querySelector('.player-wrapper img')", "the player's first item");
            // Every media element the page puts in, in order.
            await browser.EvalAsync("""
                window.shown = [];
                const record = () => {
                  const m = document.querySelector('.player-wrapper img, .player-wrapper video');
                  const src = m && m.getAttribute('src');
                  if (src && window.shown[window.shown.length - 1] !== src) window.shown.push(src);
                };
                record();
                new MutationObserver(record).observe(document.body, { subtree: true, childList: true, attributes: true });
                true
                """);
            await browser.WaitForAsync("window.shown.length >= 3", "three items played");
            // In turn from whichever item the record began with, the missing file left out.
            string[] shown = (await browser.EvalAsync("window.shown.slice(0, 3)")).AsArray().Select(n => (string)n).ToArray();
            Assert.Equal(["media/" + first, "media/" + second], shown[..2].Order());
            Assert.Equal(shown[0], shown[2]);
        }
        finally
        {
            await app.StopAsync();
        }
    }
}
