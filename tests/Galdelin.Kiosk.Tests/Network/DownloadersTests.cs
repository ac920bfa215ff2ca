/*
 * Runs the downloaders against a fresh root holding two folders: a server folder published over
 * HTTP by FolderServer, and an app folder whose start.sh names the running version, 2.0.0.0.
 * Self-update reads StableVersion.txt, then a manifest named after that version listing each
 * file's name, base64 SHA-1 and size. Files that match the running version's manifest are copied
 * and the rest are downloaded; the manifest appears in the new folder only when the update
 * succeeds. The runtime check, the start script parser, the watchdog settings and the MD5-checked
 * content downloader are covered too, the last of these through the app the program builds.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Options;
using Galdelin.Kiosk.Data.Handlers.Requests.Devices;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Modules.Downloaders.Implementations;
using Galdelin.Kiosk.Modules.Downloaders.Implementations.Installers;
using Galdelin.Kiosk.Tests.Utilities;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using MsOptions = Microsoft.Extensions.Options.Options;

namespace Galdelin.Kiosk.Tests.Network;

/// <summary>
/// Content download, application self-update, watchdog version and the runtime installer, against
/// a folder served on 127.0.0.1 as the update and content server.
/// </summary>
public class DownloadersTests : IDisposable
{
    private readonly string _root = TestPaths.NewRoot();
    /// <summary>
    /// Serves the server folder; its Requested list records the relative paths fetched, which tells
    /// a download apart from a copy.
    /// </summary>
    private readonly FolderServer _server;

    public DownloadersTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "server"));
        Directory.CreateDirectory(Path.Combine(_root, "app"));
        // The kiosk's start script names the running version.
        File.WriteAllText(Path.Combine(_root, "app", "start.sh"), "cd " + Path.Combine(_root, "app", "2.0.0.0") + "\n");
        _server = new FolderServer(Path.Combine(_root, "server"));
    }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// Writes a file into the served folder at the given relative path, creating its folders, so
    /// that the server's URL plus the same path fetches it.
    /// </summary>
    private string ServerFile(string relative, string text)
    {
        string path = Path.Combine(_root, "server", relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// One manifest entry as the downloader reads it: FileHash is the base64 of the text's SHA-1
    /// and FileSize its UTF-8 byte count, so body{} gives 6.
    /// </summary>
    private static object Manifested(string name, string text) => new
    {
        FileName = name,
        FileHash = Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(text))),
        FileSize = (long)Encoding.UTF8.GetByteCount(text)
    };

    /// <summary>
    /// Builds the kiosk's downloader on the test root and on the server's kiosk/ and watchdog/
    /// URLs. With checkRuntime, the test answers the runtime check. Without it, the real
    /// DotnetRuntimeInstaller runs and reports through the mediator.
    /// </summary>
    private KioskAppUpdatesDownloader Kiosk(RecordingMediator mediator, Func<Version, Task> checkRuntime = null)
    {
        var options = MsOptions.Create(new KioskAppOptions { AppPath = Path.Combine(_root, "app"), StartScriptPath = Path.Combine(_root, "app", "start.sh") });
        var updates = MsOptions.Create(new AppUpdateOptions { KioskAppUpdateUrl = _server.Url + "kiosk/", WatchdogAppUpdateUrl = _server.Url + "watchdog/" });
        var installer = new DotnetRuntimeInstaller(NullLogger<DotnetRuntimeInstaller>.Instance, mediator);
        return checkRuntime == null
            ? new KioskAppUpdatesDownloader(new HttpClient(), options, updates, NullLogger<KioskAppUpdatesDownloader>.Instance, installer)
            : new RuntimeCheckedDownloader(checkRuntime, new HttpClient(), options, updates, installer);
    }

    /// <summary>The kiosk's downloader with its runtime check answered by the test.</summary>
    private sealed class RuntimeCheckedDownloader(Func<Version, Task> check, HttpClient client, Microsoft.Extensions.Options.IOptions<KioskAppOptions> options,
        Microsoft.Extensions.Options.IOptions<AppUpdateOptions> updates, DotnetRuntimeInstaller installer)
        : KioskAppUpdatesDownloader(client, options, updates, NullLogger<KioskAppUpdatesDownloader>.Instance, installer)
    {
        /// <summary>
        /// Ignores the cancellation token and hands only the stable version to the test's function.
        /// </summary>
        public override Task CheckRuntime(Version stableVersion, CancellationToken cancellationToken = default) => check(stableVersion);
    }

    [Fact]
    public async Task Self_update_downloads_the_stable_version_checking_size_and_hash()
    {
        ServerFile("kiosk/StableVersion.txt", "2.1.0.5");
        ServerFile("kiosk/2.1.0.5/Galdelin.Kiosk.App.dll", "new assembly");
        ServerFile("kiosk/2.1.0.5/wwwroot/css/app.css", "body{}");
        ServerFile("kiosk/2.1.0.5/2.1.0.5.json", JsonConvert.SerializeObject(new[]
        {
            Manifested("Galdelin.Kiosk.App.dll", "new assembly"),
            Manifested("wwwroot/css/app.css", "body{}")
        }));
        // The running version already has the same app.css: it is copied, not downloaded.
        Directory.CreateDirectory(Path.Combine(_root, "app", "2.0.0.0", "wwwroot", "css"));
        File.WriteAllText(Path.Combine(_root, "app", "2.0.0.0", "wwwroot", "css", "app.css"), "body{}");
        File.WriteAllText(Path.Combine(_root, "app", "2.0.0.0", "2.0.0.0.json"), JsonConvert.SerializeObject(new[] { Manifested("wwwroot/css/app.css", "body{}") }));
        // The runtime check always passes here, so only the files decide the update.
        var downloader = Kiosk(new RecordingMediator(), _ => Task.CompletedTask);

        Version stable = await downloader.GetStableVersion(CancellationToken.None);
        Assert.Equal(new Version(2, 1, 0, 5), stable);
        Assert.True(await downloader.TryDownloadUpdatesAsync(stable, CancellationToken.None));
        string target = Path.Combine(_root, "app", "2.1.0.5");
        Assert.Equal("new assembly", File.ReadAllText(Path.Combine(target, "Galdelin.Kiosk.App.dll")));
        Assert.Equal("body{}", File.ReadAllText(Path.Combine(target, "wwwroot", "css", "app.css")));
        Assert.True(File.Exists(Path.Combine(target, "2.1.0.5.json")));
        Assert.DoesNotContain("kiosk/2.1.0.5/wwwroot/css/app.css", _server.Requested);

        // A version the server does not have is no update.
        Assert.False(await downloader.TryDownloadUpdatesAsync(new Version(9, 9), CancellationToken.None));
    }

    [Fact]
    public async Task Self_update_fails_when_a_file_does_not_match_its_manifest()
    {
        // Both texts are eight bytes long, so the size check passes and only the SHA-1 comparison
        // can refuse the file.
        ServerFile("kiosk/3.0.0.0/Galdelin.Kiosk.App.dll", "tampered");
        ServerFile("kiosk/3.0.0.0/3.0.0.0.json", JsonConvert.SerializeObject(new[] { Manifested("Galdelin.Kiosk.App.dll", "original") }));
        var downloader = Kiosk(new RecordingMediator(), _ => Task.CompletedTask);

        Assert.False(await downloader.TryDownloadUpdatesAsync(new Version(3, 0, 0, 0), CancellationToken.None));
        // The dll is fetched and then rejected, and the version's folder gets no manifest.
        Assert.Contains("kiosk/3.0.0.0/Galdelin.Kiosk.App.dll", _server.Requested);
        Assert.False(File.Exists(Path.Combine(_root, "app", "3.0.0.0", "3.0.0.0.json")));
    }

    [Fact]
    public async Task Self_update_stops_when_the_runtime_it_needs_cannot_be_installed()
    {
        ServerFile("kiosk/4.0.0.0/4.0.0.0.json", JsonConvert.SerializeObject(new[] { Manifested("a.dll", "a") }));
        ServerFile("kiosk/4.0.0.0/Galdelin.Kiosk.App.runtimeconfig.json",
            """{"runtimeOptions":{"tfm":"net10.0","frameworks":[{"name":"Microsoft.NETCore.App","version":"10.0.0"},{"name":"Microsoft.AspNetCore.App","version":"10.0.0"}]}}""");
        var mediator = new RecordingMediator();
        // No runtime override, so the real installer runs.
        var downloader = Kiosk(mediator);

        // The runtime config is read from the version's folder on the server; both frameworks it
        // names ask for 10.0.0.
        var config = await downloader.GetStableVersionRuntimeConfigAsync(new Version(4, 0, 0, 0), CancellationToken.None);
        Assert.Equal(["10.0.0", "10.0.0"], config.runtimeOptions.frameworks.Select(f => f.version));

        // The installer always wants .NET 8 too; here its install runs through the sudo stand-in,
        // which installs nothing, so the runtime is still missing and the update is refused.
        Assert.False(await downloader.TryDownloadUpdatesAsync(new Version(4, 0, 0, 0), CancellationToken.None));
        // StandIns.Lines gives the recorded command lines; one of them ran dotnet-install.sh for
        // the 8.0 channel.
        Assert.Contains(StandIns.Lines(), l => l.Contains("dotnet-install.sh") && l.Contains("--channel 8.0"));
        // The installer reports the runtimes it finds to the mediator as a kiosk device whose
        // model is .NET runtime list.
        Assert.Contains(mediator.Of<AddKioskDevice>(), d => d.DeviceModel == ".NET runtime list");
        Assert.False(Directory.Exists(Path.Combine(_root, "app", "4.0.0.0")));
    }

    [Fact]
    public void Version_comes_from_the_start_script_cd_line()
    {
        File.WriteAllText(Path.Combine(_root, "app", "start.sh"), "#!/bin/bash\ncd /opt/galdelin.kiosk/app/7.2.0.41\n./Galdelin.Kiosk.App\n");
        var downloader = Kiosk(new RecordingMediator());
        Assert.Equal(new Version(7, 2, 0, 41), downloader.GetVersionFromScript());
        // A script that does not exist gives null rather than an exception.
        Assert.Null(downloader.GetVersionFromScript(Path.Combine(_root, "missing.sh")));
    }

    [Fact]
    public async Task Watchdog_version_comes_from_the_start_script_the_watchdog_is_started_by()
    {
        // The watchdog's folders as the program's settings give them (the test leaves them as they are).
        await using WebApplication app = Galdelin.Kiosk.App.Program.BuildApp(TestPaths.Args(_root, TestPaths.FreeUrl()));
        var watchdog = app.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<WatchdogOptions>>().Value;
        // The script the installed dotnet-watchdog.sh starts the watchdog with, in the folder 042 makes for it.
        Assert.Contains($"START_SCRIPT={watchdog.StartScriptPath}\n", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Scripts", "Linux", "dotnet-watchdog.sh")));
        // The watchdog's app folder comes from WatchdogPathHelper, not from the test root.
        Assert.Equal(Galdelin.KioskConsts.PathData.WatchdogPathHelper.AppPath, watchdog.AppPath);
    }

    [Fact]
    public async Task Content_is_downloaded_into_the_content_folder_and_checked_by_md5()
    {
        ServerFile("content/services/logo.png", "logo bytes");
        ServerFile("content/ads/banner.jpg", "banner bytes");
        ServerFile("content/ads/bad.jpg", "not what the hash says");
        string contentPath = Path.Combine(_root, "content") + "/";
        // The downloader as the start registers it (AddDownloaders), its base address from the settings.
        await using WebApplication app = Galdelin.Kiosk.App.Program.BuildApp(
            [.. TestPaths.Args(_root, TestPaths.FreeUrl()), $"--KioskApplication:ContentUrl={_server.Url}content/"]);
        var downloader = app.Services.GetRequiredService<Galdelin.Kiosk.Modules.Downloaders.Interfaces.IContentDownloader>();
        // Lower-case hex MD5 of the text, the form the Content hashes are given in here.
        string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        // The list holds a leading-slash path, a plain relative path, a file with a wrong hash and
        // a null entry. The call finishes without throwing and the two good files are written, so
        // a bad or null entry does not stop the rest.
        await downloader.DownloadAllAsync(
        [
            new Content { Path = "/services/logo.png", Hash = Md5("logo bytes") },
            new Content { Path = "ads/banner.jpg", Hash = Md5("banner bytes") },
            new Content { Path = "ads/bad.jpg", Hash = Md5("expected") },
            null
        ], CancellationToken.None);

        Assert.Equal("logo bytes", File.ReadAllText(Path.Combine(contentPath, "services", "logo.png")));
        Assert.Equal("banner bytes", File.ReadAllText(Path.Combine(contentPath, "ads", "banner.jpg")));
        // CheckFileHash also accepts the hash in upper case.
        Assert.True(Galdelin.Kiosk.Utilities.Cryptography.CheckFileHash(Path.Combine(contentPath, "ads", "banner.jpg"), Md5("banner bytes").ToUpperInvariant()));
        // bad.jpg is not on disk with the hash it was requested with.
        Assert.False(Galdelin.Kiosk.Utilities.Cryptography.CheckFileHash(Path.Combine(contentPath, "ads", "bad.jpg"), Md5("expected")));

        // A valid file is not fetched again; a path out of the content folder is refused.
        int requests = _server.Requested.Count;
        await downloader.DownloadAsync(new Content { Path = "ads/banner.jpg", Hash = Md5("banner bytes") }, CancellationToken.None);
        // The file already matches its MD5, so the server sees no new request.
        Assert.Equal(requests, _server.Requested.Count);
        // ../escape.txt would resolve to the test root beside the content folder; the call throws
        // and no file appears there.
        await Assert.ThrowsAnyAsync<Exception>(() => downloader.DownloadAsync(new Content { Path = "../escape.txt", Hash = Md5("x") }, CancellationToken.None));
        Assert.False(File.Exists(Path.Combine(_root, "escape.txt")));
        // A single download with a hash mismatch throws, whereas DownloadAllAsync went on past the
        // same file.
        await Assert.ThrowsAnyAsync<Exception>(() => downloader.DownloadAsync(new Content { Path = "ads/bad.jpg", Hash = Md5("expected") }, CancellationToken.None));
    }

    [Fact]
    public async Task Multimedia_command_downloads_the_back_offices_files_into_the_content_folder()
    {
        // The back office names a file the stand-in serves, without its MD5, which the stand-in works out.
        ServerFile("files/content/ads/banner.jpg", "banner bytes");
        // ProcessingStandIn serves the API and, with --files, the server's files folder.
        await using var server = await Api.ProcessingStandIn.StartAsync("--files", Path.Combine(_root, "server", "files"));
        (await server.Http.PostAsJsonAsync("/stub/back-office", System.Text.Json.Nodes.JsonNode.Parse(
            """{"Multimedia":{"ResponseCode":100,"Multimedia":[{"MultimediaId":1,"MultimediaCatalog":"ads","MultimediaName":"banner.jpg"}]}}"""))).EnsureSuccessStatusCode();
        // Imports kiosk 42's certificate into the store before the app is built; the finally block
        // clears the store again through the app's certificate accessor.
        Services.CertificateStoreCollection.ImportKiosk(42);
        await using WebApplication app = Galdelin.Kiosk.App.Program.BuildApp([.. TestPaths.Args(_root, TestPaths.FreeUrl()),
            $"--ApiOptions:Hosts:0={server.ApiUrl}", $"--KioskApplication:ContentUrl={server.Url}/files/content/"]);
        try
        {
            // The DownloadMultimedia request carries a KioskCommand with the DownloadMultimedia
            // command id; the file lands in the content folder under its catalogue and name, as
            // ads/banner.jpg.
            await app.Services.GetRequiredService<MediatR.IMediator>().Send(new Galdelin.Kiosk.Processing.Mediator.Requests.DownloadMultimedia(
                new Garvifen.BusinessObjects.Kiosk.KioskCommand { KioskCommandID = 1, CommandID = Galdelin.Kiosk.Processing.CommandTypeExtensions.DownloadMultimedia }));
            Assert.Equal("banner bytes", File.ReadAllText(Path.Combine(_root, "content", "ads", "banner.jpg")));
        }
        finally
        {
            Services.CertificateStoreCollection.Clear(app.Services.GetRequiredService<global::Interfaces.Certificates.ICertificateAccessor>());
        }
    }
}
