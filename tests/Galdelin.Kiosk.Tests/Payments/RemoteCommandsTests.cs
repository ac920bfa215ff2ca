/*
 * Sends each remote command's MediatR request straight to a container built by hand, and reads
 * what the handlers did from the Server proxy's call log: uploads through SendLogsAsync and status
 * reports through UpdateCommandAsync. Mediator() builds a fresh provider for each test, with
 * settings, a kiosk.db under a new root, the 7-Zip archiver and DispatchProxy-made Server objects
 * behind the server's client, the network manager, the services store, the groups repository and
 * the content downloader. Setting Fail makes the client's tasks fault with HttpRequestException.
 * SevenZipEntries has the 7z command-line tool list an uploaded archive's entries.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Archivers;
using Archivers.Interfaces;
using Galdelin.Kiosk.Data.Repository;
using Galdelin.Kiosk.Data.Repository.Ad;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Data.Repository.Execute;
using Galdelin.Kiosk.Integration.Api;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.MediatR;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Processing;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Processing.SendLog.Utils;
using Garvifen.BusinessObjects.Kiosk;
using MediatR;

namespace Galdelin.Kiosk.Tests.Payments;

/// <summary>
/// Remote commands as the program's MediatR scan joins them, each reporting its status to the
/// processing server's client (a recording stand-in); the logs command packs what it collects with
/// 7-Zip and uploads it under the command's id.
/// </summary>
[Collection("Settings")]
public class RemoteCommandsTests
{
    /// <summary>
    /// DispatchProxy.Create returns the interface type, but the object is a Server, so the cast
    /// keeps access to Calls and Fail. xUnit makes a new class instance for each test, so each test
    /// starts with an empty log.
    /// </summary>
    private readonly Server _server = DispatchProxy.Create<IUpdatesApiClient, Server>() as Server;

    /// <summary>
    /// Set by Mediator(), so tests that open the database must call Mediator() first.
    /// </summary>
    private ServiceProvider _provider;

    private IMediator Mediator()
    {
        // The logs are code page 1251 text; the start registers the code pages (AddPrinters).
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSettings();
        // The same recording object is registered as the server's client, so _server.Calls holds
        // every client call the handlers make.
        services.AddSingleton((IUpdatesApiClient)(object)_server);
        // A separate Server object, whose calls are not in _server.Calls. Its IsConnected getter
        // answers true.
        services.AddSingleton(DispatchProxy.Create<INetworkDeviceManager, Server>());
        services.AddSingleton<ISevenZipArchiver, SevenZipArchiver>();
        services.AddHttpClient();
        services.AddSingleton<Galdelin.Kiosk.Common.Interfaces.DI.IServiceResolver, Galdelin.Kiosk.Common.DI.ServiceResolver>();
        // The kiosk database as the database registration builds it (no password), for the query
        // command and the ad player's playlist the film command reloads.
        SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3mc());
        // A new root on each call gives each test its own empty kiosk.db.
        services.AddOptions<DatabaseOptions>().Configure(o => o.DbPath = Path.Combine(TestPaths.NewRoot(), "kiosk.db"));
        services.AddSingleton<IDbCryptoService, Galdelin.Kiosk.Tests.Services.ServicesDatabase.UnusedCryptoService>();
        services.AddSingleton<IKioskDbContextFactory, KioskDbContextFactory>();
        services.AddDbContextFactory<KioskDbContext>((_, _) => { }, ServiceLifetime.Singleton);
        services.AddScoped<IExecuteQuery, ExecuteUniversalQuery>();
        services.AddScoped<PlayListRepository>();
        // The services' store, groups and images of the services update, which fails before them.
        services.AddSingleton(DispatchProxy.Create<Galdelin.Kiosk.Interfaces.DB.IDBServices, Server>());
        services.AddSingleton(DispatchProxy.Create<Galdelin.Kiosk.Data.Repository.Interfaces.IServiceGroupsRepository, Server>());
        services.AddSingleton(DispatchProxy.Create<Galdelin.Kiosk.Modules.Downloaders.Interfaces.IContentDownloader, Server>());
        MediatorExtensions.AddMediatR(services);
        _provider = services.BuildServiceProvider();
        return _provider.GetRequiredService<IMediator>();
    }

    /// <summary>
    /// Every command carries KioskCommandID 77, which the logs test expects as each upload's first
    /// argument.
    /// </summary>
    private static KioskCommand Command(int commandId, string args) =>
        new() { KioskCommandID = 77, CommandID = commandId, RawArgs = args };

    [Fact]
    public async Task Logs_command_uploads_each_part_as_a_7z_archive_then_reports_success()
    {
        var mediator = Mediator();

        // The dateFrom value does not parse as a date, yet both journals are still expected.
        // TakeScreenshot=0 keeps the uploads to exactly two.
        await mediator.Send(new SendLogsToServerRequest(Command(CommandTypeExtensions.SendLogsToServer, "dateFrom=not a date;systemEventLog=1;appEventLog=1;TakeScreenshot=0")));

        var uploads = _server.Calls.Where(c => c.Name == nameof(IUpdatesApiClient.SendLogsAsync)).ToList();
        // Args[0] is the command id, Args[1] the file name and Args[2] the archive bytes.
        Assert.Equal(new[] { "system.csv.7z", "application.csv.7z" }, uploads.Select(u => (string)u.Args[1]));
        Assert.All(uploads, u => Assert.Equal(77, u.Args[0]));
        Assert.Equal("system.csv", SevenZipEntries((byte[])uploads[0].Args[2]));

        // Exactly one status is reported, after the uploads.
        var status = Assert.Single(_server.Calls, c => c.Name == nameof(IUpdatesApiClient.UpdateCommandAsync));
        Assert.True(((KioskCommand)status.Args[0]).ExecutedSuccess);
    }

    [Fact]
    public async Task System_log_of_a_logs_command_without_dates_is_the_journals_not_its_refusal_of_the_open_range()
    {
        // The command's range without dateFrom and dateTo, as the handler makes it; code page 1251
        // as the program's start registers it (007's bootstrap).
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        // MinValue to MaxValue is the open range the handler builds when no dates are given.
        byte[] log = await Galdelin.Kiosk.Processing.SendLog.LinuxSystemLogProvider.GetLogsAsync(DateTime.MinValue, DateTime.MaxValue);

        Assert.DoesNotContain("Failed to parse timestamp", System.Text.Encoding.ASCII.GetString(log));
    }

    [Fact]
    public async Task Logs_command_whose_upload_fails_reports_no_success()
    {
        var mediator = Mediator();
        // Fail is set before the send, so the first upload faults.
        _server.Fail = true;

        // The upload's exception propagates out of Send.
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            mediator.Send(new SendLogsToServerRequest(Command(CommandTypeExtensions.SendLogsToServer, "systemEventLog=1"))));

        // A failed upload reports no status at all.
        Assert.DoesNotContain(_server.Calls, c => c.Name == nameof(IUpdatesApiClient.UpdateCommandAsync));
    }

    /// <summary>
    /// Status reports in call order, one per command handled.
    /// </summary>
    private List<KioskCommand> Statuses() =>
        _server.Calls.Where(c => c.Name == nameof(IUpdatesApiClient.UpdateCommandAsync)).Select(c => (KioskCommand)c.Args[0]).ToList();

    [Fact]
    public async Task Query_command_counts_changed_rows_uploads_a_selects_rows_and_refuses_other_statements()
    {
        var mediator = Mediator();
        // Migrating creates the Languages table with its seeded rows.
        await using (var context = await _provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContextAsync())
            await context.MigrateAsync();

        // Each statement travels in ExtendedData with empty arguments.
        foreach (var sql in new[] { "update Languages set Name = Name", "delete from Languages where Id = 3", "select Id, Name from Languages order by Id", "drop table Languages" })
        {
            var command = Command(CommandTypeExtensions.ExecuteQuery, "");
            command.ExtendedData = sql;
            await mediator.Send(new ExecuteQueryRequest(command));
        }

        var statuses = Statuses();
        // ExecutedSuccess is nullable, hence bool?. Only the drop is refused.
        Assert.Equal(new bool?[] { true, true, true, false }, statuses.Select(x => x.ExecutedSuccess));
        // The update touches all 3 seeded rows.
        Assert.Equal("Оновлено 3 рядків.", statuses[0].ErrorMessage);
        Assert.Equal("Видалено 1 рядків.", statuses[1].ErrorMessage);
        // Only the select uploads its rows, archived as queryResults.csv.7z.
        var upload = Assert.Single(_server.Calls, c => c.Name == nameof(IUpdatesApiClient.SendLogsAsync));
        Assert.Equal("queryResults.csv.7z", upload.Args[1]);
        Assert.Equal("queryResults.csv", SevenZipEntries((byte[])upload.Args[2]));
        await using (var context = await _provider.GetRequiredService<IKioskDbContextFactory>().CreateDbContextAsync())
            Assert.Equal(2, await context.Languages.CountAsync());
    }

    [Fact]
    public async Task Net_code_is_compiled_and_run_and_code_that_does_not_compile_fails_with_the_compilers_error()
    {
        var mediator = Mediator();

        var ok = Command(CommandTypeExtensions.CompileAndRunNetCode, "");
        // Range(1, 6) sums to 21, and 21 * 2 = 42, which is the result the status carries.
        ok.ExtendedData = "Enumerable.Range(1, 6).Sum() * 2";
        await mediator.Send(new CompileAndRunNetCode(ok));
        var broken = Command(CommandTypeExtensions.CompileAndRunNetCode, "");
        // Assigning a string to an int cannot compile, so the status carries the CS0029 error.
        broken.ExtendedData = "int x = \"six\";";
        await mediator.Send(new CompileAndRunNetCode(broken));

        var statuses = Statuses();
        Assert.True(statuses[0].ExecutedSuccess);
        Assert.Equal("42", statuses[0].ErrorMessage);
        Assert.False(statuses[1].ExecutedSuccess);
        Assert.Contains("CS0029", statuses[1].ErrorMessage);
    }

    [Fact]
    public async Task Film_is_downloaded_into_the_media_folder_and_a_command_without_its_address_fails()
    {
        var mediator = Mediator();
        // The listener answers one request with "film bytes" and closes it.
        string url = TestPaths.FreeUrl() + "/";
        using var listener = new HttpListener { Prefixes = { url } };
        listener.Start();
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync("film bytes"u8.ToArray());
            context.Response.Close();
        });

        string name = $"film-{Guid.NewGuid():N}.mp4";
        await mediator.Send(new DownloadFilmRequest(Command(CommandTypeExtensions.DownloadFilm, $"URI={url}films/{name}")));
        // Awaiting served ensures the request really reached the listener before the second
        // command.
        await served;
        // Without a URI argument there is nothing to download, so this command must fail.
        await mediator.Send(new DownloadFilmRequest(Command(CommandTypeExtensions.DownloadFilm, "name=a.mp4")));

        var statuses = Statuses();
        Assert.True(statuses[0].ExecutedSuccess, statuses[0].ErrorMessage);
        // The film lands in the media folder, not the film folder, and the file is deleted
        // afterwards.
        Assert.Equal("film bytes", File.ReadAllText(Path.Combine(DispatcherPathProvider.MediaFolder, name)));
        Assert.False(File.Exists(Path.Combine(DispatcherPathProvider.FilmFolder, name)));
        Assert.False(statuses[1].ExecutedSuccess);
        File.Delete(Path.Combine(DispatcherPathProvider.MediaFolder, name));
    }

    [Fact]
    public async Task Services_update_whose_hashes_the_server_does_not_send_reports_the_failure()
    {
        var mediator = Mediator();
        // The hash request faults, and its message "server unreachable" becomes the status's
        // ErrorMessage.
        _server.Fail = true;

        // The update's notification then goes to the kiosk's service lists, which this provider
        // leaves out (the cash desk's list needs the payments receiver): resolving them fails last.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            mediator.Send(new UpdateService(Command(CommandTypeExtensions.UpdateService, "services_to_update=12,15"))));

        Assert.Contains(_server.Calls, c => c.Name == nameof(IUpdatesApiClient.GetServicesInfoHashZipAsync));
        var status = Assert.Single(Statuses());
        Assert.False(status.ExecutedSuccess);
        Assert.Equal("server unreachable", status.ErrorMessage);
    }

    /// <summary>The names of the files in a 7z archive, as 7-Zip itself lists them.</summary>
    private static string SevenZipEntries(byte[] archive)
    {
        // Runs "7z l -slt", which prints a "Path = " line for each entry and one for the archive
        // itself; lines ending in .7z are dropped. Exit code 0 shows 7-Zip could read the archive.
        // The 7z tool must be on the PATH.
        string file = Path.Combine(TestPaths.NewRoot(), "a.7z");
        File.WriteAllBytes(file, archive);
        var list = Process.Start(new ProcessStartInfo("7z", ["l", "-slt", file]) { RedirectStandardOutput = true })!;
        string output = list.StandardOutput.ReadToEnd();
        list.WaitForExit();
        Assert.Equal(0, list.ExitCode);
        return string.Join(",", output.Split('\n').Where(l => l.StartsWith("Path = ") && !l.EndsWith(".7z")).Select(l => l["Path = ".Length..].Trim()));
    }

    /// <summary>
    /// The processing server's client and the network, as a recording stand-in: every call is
    /// kept; the network is connected; with Fail set, the server's calls throw as an unreachable
    /// server does.
    /// </summary>
    public class Server : DispatchProxy
    {
        public List<(string Name, object[] Args)> Calls { get; } = new();
        public bool Fail { get; set; }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            // Added under a lock because handlers may call the proxy from several threads.
            lock (Calls)
                Calls.Add((method.Name, args));
            // IsConnected is a property, so its call arrives as the getter get_IsConnected.
            if (method.Name == "get_IsConnected")
                return true;
            if (method.ReturnType == typeof(Task))
                return Fail ? Task.FromException(new HttpRequestException("server unreachable")) : Task.CompletedTask;
            // Task<T>'s T is only known at run time, so FromException<T> is built by reflection.
            if (Fail && method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethods().Single(m => m.Name == nameof(Task.FromException) && m.IsGenericMethod)
                    .MakeGenericMethod(method.ReturnType.GetGenericArguments()).Invoke(null, [new HttpRequestException("server unreachable")]);
            // Otherwise it returns a value type's default, or null for reference types and void.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
