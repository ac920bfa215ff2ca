using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Modules.LocalStorage;
using Galdelin.Kiosk.Modules.LocalStorage.Interfaces;
using Galdelin.Kiosk.Utilities.Common.DI;
using Galdelin.KioskConsts.PathData;
using Microsoft.Extensions.DependencyInjection;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// Paths, the service locator and local storage as the program's start joins them. PathHelper and
/// DependencyManager are per process, so these tests share one collection.
/// </summary>
[Collection("Utilities host")]
public class UtilitiesStartTests
{
    [Fact]
    public void Start_puts_the_kiosk_folders_under_the_configured_root_and_hands_the_provider_to_the_locator()
    {
        string root = TestPaths.NewRoot();
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()));

        // The first start in this process fixes the paths, under one of the tests' own roots.
        string testRoots = Path.Combine(Path.GetTempPath(), "kiosk-tests");
        foreach (string folder in new[] { PathHelper.LogPath, PathHelper.PosLogFolderPath, PathHelper.AppPath, PathHelper.MultimediaPath, PathHelper.MediaPath })
        {
            Assert.StartsWith(testRoots, folder);
            Assert.True(Directory.Exists(folder), folder);
        }
        Assert.StartsWith(testRoots, PathHelper.DbPath);
        Assert.EndsWith("/kiosk.db", PathHelper.DbPath);

        // Every start registers the one StorageManager of the process; the locator holds the
        // provider of the latest start (tests of other areas start hosts in parallel).
        Assert.Same(StorageManagerContainer.StorageManager, DependencyManager.Resolve<IStorageManager>());
        Assert.Same(StorageManagerContainer.StorageManager, app.Services.GetRequiredService<IStorageManager>());
        Assert.Same(app.Services.GetRequiredService<IStorageManager>(), app.Services.GetRequiredService<Lazy<IStorageManager>>().Value);
    }

    [Fact]
    public void Local_storage_keeps_values_across_a_restart_and_replaces_a_broken_file()
    {
        Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl()));
        var storage = DependencyManager.Resolve<IStorageManager>();
        string key = "test-" + Guid.NewGuid().ToString("N");
        storage.Storage.Settings.SetValue(key, "42");
        storage.Storage.AfterStart.CompletedSingleRunTasks[key] = DateTime.UnixEpoch;
        storage.Save();

        var reloaded = new StorageManager();
        Assert.Equal("42", reloaded.Storage.Settings.GetValue<string>(key));
        Assert.Equal(DateTime.UnixEpoch, reloaded.Storage.AfterStart.CompletedSingleRunTasks[key]);
        Assert.Equal(Storage.CurrentVersion, reloaded.Storage.Version);

        File.WriteAllText(reloaded.FullStoragePath, "<Storage><Settings>broken");
        var fresh = new StorageManager();
        Assert.Null(fresh.Storage.Settings.GetValue<string>(key));
        Assert.Equal(Storage.CurrentVersion, fresh.Storage.Version);

        // The kiosk's own storage file gets back the values it had, less this test's key.
        storage.Storage.Settings.RemoveValue(key);
        storage.Storage.AfterStart.CompletedSingleRunTasks.Remove(key);
        storage.Save();
    }
}

/// <summary>
/// Run after the parallel tests, so that a start here never moves the paths of another test's start.
/// </summary>
[CollectionDefinition("Utilities host", DisableParallelization = true)]
public class UtilitiesHostCollection
{
}
