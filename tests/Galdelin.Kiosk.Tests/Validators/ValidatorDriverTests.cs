/*
 * Runs each cash validator driver against a simulated device on a pseudo-terminal path and checks
 * the driver's events, which ValidatorHost.Subscribe turns into strings in a BlockingCollection.
 * Each test waits on that collection against one deadline, so a silent driver fails the test
 * instead of hanging it. ValidatorHost builds the kiosk app once, lazily, so DependencyManager can
 * resolve SettingsManager; those settings are shared static state, so each test sets
 * AllowWorkWithOutValidator itself and restores the flags it changes in finally. Tests use
 * distinct ports and share the "Validators" collection, whose definition turns off parallel runs.
 */
using System.Collections.Concurrent;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Interfaces.Exceptions;
using Galdelin.Kiosk.Utilities.Common.DI;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using SettingsConfig;
using ValidatorDevice;
using CashCodeValidator = Garvifen.Terminal.Devices.Validators.CashCode.CashCodeValidator;
using Factory = Garvifen.Terminal.Devices.Validators.CashValidator.CashValidator;

namespace Galdelin.Kiosk.Tests.Validators;

using Settings = global::SettingsConfig.Settings;
using Validators = global::Interfaces.CashValidator.Enums.Validators;

/// <summary>
/// Each driver, made by the factory as PaymentsReceiver makes it, against the validator device
/// stand-in on a pseudo-terminal: a 50 and a 100 go into escrow and are stacked on the EscrowBill
/// event (as PaymentsReceiver does), and a note the device does not know is rejected.
/// </summary>
[Collection("Validators")]
public class ValidatorDriverTests
{
    /// <summary>
    /// One budget per test: every wait below draws on the same deadline rather than getting 20
    /// seconds of its own.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    [Theory]
    [InlineData("cashcode", Validators.CashCode, "/dev/ttyS91")]
    [InlineData("jcm", Validators.Jcm, "/dev/ttyS92")]
    [InlineData("nv9", Validators.NV9, "/dev/ttyS93")]
    [InlineData("smartpayout", Validators.SmartPayout, "/dev/ttyS94")]
    [InlineData("cashflow", Validators.CashFlow, "/dev/ttyS95")]
    public void Driver_stacks_the_inserted_notes_and_reports_the_rejected_one(string protocol, Validators type, string port)
    {
        // With this false the factory opens a real driver; when true it hands back the null
        // validator instead.
        ValidatorHost.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        using Device device = Device.Create(protocol);
        device.Start(port);
        var events = new BlockingCollection<string>();
        ICashValidator validator = ValidatorHost.Create(type, port, events);
        try
        {
            Assert.Equal(port, validator.PortName);
            var until = DateTime.UtcNow + Wait;
            // Time left until the deadline, clamped to zero, so once it passes TryTake returns
            // false at once and every wait loop ends.
            TimeSpan Left() => until > DateTime.UtcNow ? until - DateTime.UtcNow : TimeSpan.Zero;
            // Acceptance is switched on once the device has reported itself initialized or disabled,
            // as a payment does.
            while (events.TryTake(out string e, Left()) && e != "initializing" && e != "disabled")
            {
            }
            // Only after the init or disabled event, or after the deadline ran out.
            validator.Enable(true);
            device.Insert(50);
            device.Insert(100);
            // Two known notes and then one the device does not know, queued in that order.
            device.InsertRejected();

            var stacked = new List<string>();
            bool rejected = false;
            // Stops once both notes are stacked and a rejection was seen, or when the deadline
            // ends; escrow and other events are skipped.
            while ((stacked.Count < 2 || !rejected) && events.TryTake(out string e, Left()))
            {
                if (e.StartsWith("stacked "))
                    stacked.Add(e);
                // Stays true once a rejection has been seen.
                rejected |= e == "rejecting";
            }
            // Order matters: the 50 must be stacked before the 100.
            Assert.Equal(new[] { "stacked 50", "stacked 100" }, stacked);
            Assert.True(rejected, "no RejectingBill event");
            // Checks the device side too: it stacked exactly these notes.
            Assert.Equal(new[] { 50, 100 }, device.Stacked);
        }
        finally
        {
            // Runs even on a failed assertion so the port is released for the other tests.
            validator.Close();
        }
    }

    [Fact]
    public void CashCode_enables_a_note_again_after_the_device_reset_itself_with_all_notes_disabled()
    {
        var settings = ValidatorHost.Settings.ValidatorSettings;
        settings.AllowWorkWithOutValidator = false;
        // Saved so the shared setting is put back in finally.
        bool secureMode = settings.SecureMode;
        settings.SecureMode = false;
        using var device = (CcnetDevice)Device.Create("cashcode");
        device.Start("/dev/ttyS97");
        var events = new BlockingCollection<string>();
        var validator = (CashCodeValidator)ValidatorHost.Create(Validators.CashCode, "/dev/ttyS97", events);
        try
        {
            var until = DateTime.UtcNow + Wait;
            TimeSpan Left() => until > DateTime.UtcNow ? until - DateTime.UtcNow : TimeSpan.Zero;
            while (events.TryTake(out string e, Left()) && e != "initializing" && e != "disabled")
            {
            }
            validator.Enable(true);
            // Idling is awaited so that the driver has finished enabling before the device resets.
            while (events.TryTake(out string e, Left()) && e != "idling")
            {
            }

            // The device initializes again with every note disabled; the 50 is then enabled alone.
            device.Reinitialize();
            while (events.TryTake(out string e, Left()) && e != "initializing")
            {
            }
            // Only the 50 in UAH is enabled here, after the reset left every note disabled.
            validator.EnableBill(50UL, ValidatorCurrency.UAH, true, true);
            device.Insert(50);

            bool stacked = false;
            // Ends at the first "stacked 50" or at the deadline.
            while (!stacked && events.TryTake(out string e, Left()))
            {
                stacked = e == "stacked 50";
            }
            Assert.True(stacked, "the 50 enabled after the device's reset was not taken");
            Assert.Equal(new[] { 50 }, device.Stacked);
        }
        finally
        {
            // Restores the shared setting for the tests that follow.
            settings.SecureMode = secureMode;
            validator.Close();
        }
    }

    [Fact]
    public void CashCode_with_blocking_on_error_blocks_on_a_jam_and_unlocks_when_the_device_initializes_again()
    {
        var settings = ValidatorHost.Settings.ValidatorSettings;
        settings.AllowWorkWithOutValidator = false;
        // With this on, a device error is expected to block the driver; it is set back to false in
        // finally.
        settings.BlockValidatorOnError = true;
        using var device = (CcnetDevice)Device.Create("cashcode");
        device.Start("/dev/ttyS98");
        var events = new BlockingCollection<string>();
        // Collects the State of each blocked event; null marks the unblock.
        var blocked = new BlockingCollection<ValidatorState?>();
        ICashValidator validator = ValidatorHost.Create(Validators.CashCode, "/dev/ttyS98", events);
        try
        {
            // Attached after Create returns; no event is expected before the jam below.
            validator.VlaidatorBlocked += (_, e) => blocked.Add(e.State);
            var until = DateTime.UtcNow + Wait;
            TimeSpan Left() => until > DateTime.UtcNow ? until - DateTime.UtcNow : TimeSpan.Zero;
            while (events.TryTake(out string e, Left()) && e != "initializing" && e != "disabled")
            {
            }

            // A jam must raise the blocked event with Jammed and set IsBlocked.
            device.Jam(true);
            Assert.True(blocked.TryTake(out ValidatorState? state, Left()), "no VlaidatorBlocked event on the jam");
            Assert.Equal(ValidatorState.Jammed, state);
            Assert.True(validator.IsBlocked);

            // Clearing the jam makes the device initialize again, which must raise the event with
            // a null state and clear IsBlocked.
            device.Jam(false);
            Assert.True(blocked.TryTake(out state, Left()), "no VlaidatorBlocked event when the device initialized again");
            Assert.Null(state);
            Assert.False(validator.IsBlocked);
        }
        finally
        {
            settings.BlockValidatorOnError = false;
            validator.Close();
        }
    }

    [Fact]
    public void CashCode_whose_bill_table_read_failed_at_open_opens_at_the_next_attempt()
    {
        ValidatorHost.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        using var device = (CcnetDevice)Device.Create("cashcode");
        // The device fails its first bill table read only, so only the first open fails.
        device.FailBillTableReads = 1;
        device.Start("/dev/ttyS99");
        var events = new BlockingCollection<string>();

        // The failed read surfaces from the factory as NotFound rather than as a driver error.
        var error = Assert.Throws<ValidatorException>(() => ValidatorHost.Create(Validators.CashCode, "/dev/ttyS99", events));
        Assert.Equal(ValidatorStatusCode.NotFound, error.ValidatorStatusCode);

        // The next attempt, as PaymentsReceiver makes it, finds the device and polls it.
        ICashValidator validator = ValidatorHost.Create(Validators.CashCode, "/dev/ttyS99", events);
        try
        {
            // The full Wait is used here because there is no shared deadline in this test.
            Assert.True(events.TryTake(out string e, Wait), "no event from the reopened device");
            Assert.Contains(e, new[] { "initializing", "disabled" });
        }
        finally
        {
            validator.Close();
        }
    }
}

/// <summary>
/// The kiosk's host, built once as the program builds it, so that the drivers find the settings and
/// the local storage through DependencyManager.
/// </summary>
internal static class ValidatorHost
{
    /// <summary>
    /// Lazy builds the app at most once for all tests, on a new root directory and a free URL from
    /// TestPaths.
    /// </summary>
    private static readonly Lazy<WebApplication> App = new(() =>
        Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl())));

    public static Settings Settings
    {
        get
        {
            // Forces the app to be built before DependencyManager is asked for the settings.
            _ = App.Value;
            return DependencyManager.Resolve<SettingsManager>().Settings;
        }
    }

    /// <summary>
    /// Runs the factory on a thread of its own, since each driver installs its event context on the
    /// thread that makes it, and stacks every note the driver reports in escrow.
    /// </summary>
    public static ICashValidator Create(Validators type, string port, BlockingCollection<string> events, Action<ICashValidator> afterError = null)
    {
        _ = App.Value;
        ICashValidator validator = null;
        Exception error = null;
        var thread = new Thread(() =>
        {
            try
            {
                // Subscribe is passed as the factory's callback so handlers are attached before
                // the driver's first events; afterError goes through unchanged.
                validator = Factory.Create(type, port, v => Subscribe(v, events), afterError);
            }
            catch (Exception ex)
            {
                error = ex;
            }
        });
        thread.Start();
        // Join makes this call synchronous; an exception caught on the factory thread is then
        // thrown to the caller.
        thread.Join();
        if (error != null)
            throw error;
        return validator;
    }

    private static void Subscribe(ICashValidator validator, BlockingCollection<string> events)
    {
        validator.EscrowBill += (_, e) =>
        {
            events.Add($"escrow {e.Denomination}");
            // Stacks every escrowed note from inside the handler, so the tests see "escrow" then
            // "stacked" for each note.
            validator.StackBill();
        };
        validator.BillStacked += (_, e) => events.Add($"stacked {e.Denomination}");
        validator.RejectingBill += (_, _) => events.Add("rejecting");
        validator.BillReturned += (_, _) => events.Add("returned");
        validator.Initializing += (_, _) => events.Add("initializing");
        validator.Disabled += (_, _) => events.Add("disabled");
        validator.Idling += (_, _) => events.Add("idling");
    }
}

/// <summary>
/// Groups the driver and factory tests so they never run in parallel over the shared settings and
/// devices.
/// </summary>
[CollectionDefinition("Validators", DisableParallelization = true)]
public class ValidatorsCollection
{
}
