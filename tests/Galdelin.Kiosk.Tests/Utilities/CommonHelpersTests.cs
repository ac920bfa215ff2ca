/*
 * Tests for the shared helpers: property-string parsing, lookups over a parameter tree, the
 * ordered event queue, the periodic timer, the file polling watcher, serial port reservation and
 * the expiring list. Each test builds its own helper instance. Only the event test uses the
 * class's Numbers event, which it subscribes to and then unsubscribes from.
 */
using Galdelin.Kiosk.Common;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.Interfaces.Data;
using Galdelin.Kiosk.CommonExtentions.EventChannels;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.CommonExtentions.FileSystemHelpers;
using Galdelin.Kiosk.CommonExtentions.TimerHelpers;
using Utilities;
using Utilities.DataStructures;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>The shared helpers of parts 003 and 011.</summary>
public class CommonHelpersTests
{
    /// <summary>
    /// The event queue attaches and detaches its handler through this event, so after Unsubscribe
    /// the field is null again.
    /// </summary>
    private event EventHandler<int> Numbers;

    [Fact]
    public void Properties_string_parses_into_pairs_with_escaped_separators()
    {
        // For a key that appears twice, the later value wins ("456"). "%3B" is decoded to ';'
        // after splitting, so it does not cut "name" in two. A key with no '=' maps to an empty
        // string.
        var pairs = "account=123;name=a%3Bb;flag;account=456".StringToDictionary();
        Assert.Equal("456", pairs["account"]);
        Assert.Equal("a;b", pairs["name"]);
        Assert.Equal(string.Empty, pairs["flag"]);
        // "x7" does not convert to int, so the supplied default 7 is returned.
        Assert.Equal(7, "x7".GetValueOrDefault<int>(7));
    }

    [Fact]
    public void Payment_params_are_read_by_name_and_by_path_as_the_asked_type()
    {
        // A payment's parameters as it builds them: a flat list hung into a tree.
        var flat = new List<ClienveldeNixParam>
        {
            new() { Id = 1, Name = "card" },
            new() { Id = 2, ParentId = 1, Name = "holder", StringValue = "A" },
            new() { Id = 3, Name = "card" },
            new() { Id = 4, ParentId = 3, Name = "limit", NumberValue = 2500.5m },
            new() { Id = 5, ParentId = 3, Name = "active", StringValue = "1" },
            new() { Id = 6, Name = "DisplayOnlyUserInputDetails", StringValue = "true" },
            new() { Id = 7, Name = "count", StringValue = "seven" },
        };
        // GenerateTree hangs each entry that has a ParentId under the entry with that Id, so
        // "holder" sits under the first "card" and "limit" and "active" under the second.
        var items = flat.Cast<ITreeItem<int>>().GenerateTree().Cast<IClienveldeNixParam>().ToList();

        // Name lookup ignores case, and the string "true" converts to the asked bool.
        Assert.True(items.GetValue("displayonlyuserinputdetails", false));
        // "seven" cannot become an int, so the default -1 comes back instead of an exception.
        Assert.Equal(-1, items.GetValue("count", -1));
        Assert.Equal("A", items.GetChildValue<string>("CARD", "Holder"));
        // The first "card" lacks "limit": a child is looked for in the first match only, while the
        // path search goes on to the second.
        Assert.Null(items.GetChildValue<decimal?>("card", "limit"));
        // Empty segments from leading, trailing or doubled slashes are skipped, and the search
        // reaches the second "card".
        Assert.Equal(2500.5m, items.FindParamByPath("/card//limit/").NumberValue);
        Assert.Equal("A", items.GetStringParamValue("card/holder"));
        // A path whose last segment matches nothing yields null rather than throwing.
        Assert.Null(items.GetStringParamValue("card/none"));
    }

    [Fact]
    public async Task Event_queue_runs_handlers_one_after_another_and_survives_a_failing_one()
    {
        using var manager = new EventQueueManager(CancellationToken.None);
        var seen = new List<int>();
        var done = new TaskCompletionSource();
        manager.Subscribe<int>(this, h => Numbers += h, h => Numbers -= h, async (_, n) =>
        {
            await Task.Delay(10);
            if (n == 2) throw new InvalidOperationException("fails");
            seen.Add(n);
            if (n == 3) done.SetResult();
        }, CancellationToken.None);

        // The three raises happen back to back, yet the 10 ms delays still run in order because
        // the queue starts a handler only after the previous one ends. The exception for 2 is
        // swallowed and 3 still runs.
        Numbers?.Invoke(this, 1);
        Numbers?.Invoke(this, 2);
        Numbers?.Invoke(this, 3);
        await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal([1, 3], seen);

        manager.Unsubscribe(this);
        Assert.Null(Numbers);
    }

    [Fact]
    public async Task Periodic_timer_repeats_until_stopped_and_file_watcher_reports_changed_size()
    {
        int ticks = 0;
        // The callback throws on every tick. A tick count above 1 after 200 ms shows that a
        // failing callback does not end the timer.
        await using (var timer = new AsyncPeriodicTimer(TimeSpan.FromMilliseconds(20), () => { Interlocked.Increment(ref ticks); throw new InvalidOperationException(); }, null))
        {
            await Task.Delay(200);
            timer.Stop();
        }
        int stoppedAt = Volatile.Read(ref ticks);
        Assert.True(stoppedAt > 1);
        await Task.Delay(100);
        // At most one more tick is allowed after Stop, for one already under way when it was
        // called.
        Assert.InRange(Volatile.Read(ref ticks), stoppedAt, stoppedAt + 1);

        string file = Path.Combine(TestPaths.NewRoot(), "app.log");
        var changes = new List<string>();
        // The path is passed as a function and polled every 20 ms. The 100 ms wait lets the first
        // polls see no file.
        using var watcher = new FilePollingWatcher(() => file, TimeSpan.FromMilliseconds(20), CancellationToken.None);
        watcher.FileChangedAsync += path => { lock (changes) changes.Add(path); return Task.CompletedTask; };
        watcher.Start();
        await Task.Delay(100);
        // Moved into place whole: a poll between the file's creation and its write would see two changes.
        File.WriteAllText(file + ".new", "one");
        File.Move(file + ".new", file);
        await Task.Delay(150);
        File.AppendAllText(file, "two");
        await Task.Delay(150);
        // One change for the file appearing and one for its size growing after the append.
        Assert.Equal(2, changes.Count);
    }

    [Fact]
    public void Serial_port_is_reserved_by_one_device_until_released()
    {
        // Adding the process id keeps the name unique to this run. Reservation only tracks names,
        // so no device has to exist.
        string port = "/dev/ttyTEST" + Environment.ProcessId;
        Assert.True(SerialPortManager.ReservePort(port));
        Assert.False(SerialPortManager.ReservePort(port));
        Assert.False(SerialPortManager.IsPortAvailable(port));
        Assert.True(SerialPortManager.ReleasePort(port));
        // Releasing a port that is not reserved returns false instead of throwing.
        Assert.False(SerialPortManager.ReleasePort(port));
        Assert.True(SerialPortManager.IsPortAvailable(port));
    }

    [Fact]
    public async Task Expiring_list_drops_a_value_once_the_minutes_it_was_added_for_are_over()
    {
        // As the senders mark an id in process for the minutes they give; none here, so it lapses at once.
        var inProcess = new ExpirationList<long>();
        // A lifetime of 0 minutes means the value is already expired when the 50 ms delay ends.
        inProcess.Add(7, 0);
        await Task.Delay(50);
        Assert.False(inProcess.Contains(7));
    }
}
