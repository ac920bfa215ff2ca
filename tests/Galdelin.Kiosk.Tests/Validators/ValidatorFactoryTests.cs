/*
 * Checks how the factory picks a validator, counting failed attempts through the afterError
 * callback. With Validators.All and a CashCode device answering, it must return the CashCode
 * driver after two other kinds failed. With no device on the port, all five kinds must fail and
 * NotFound is thrown. With AllowWorkWithOutValidator on, it returns the null validator, which
 * needs no device. The tests reuse ValidatorHost and the "Validators" collection, so they never
 * run in parallel with the driver tests.
 */
using System.Collections.Concurrent;
using Galdelin.Kiosk.Interfaces.Exceptions;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using ValidatorDevice;
using Factory = Garvifen.Terminal.Devices.Validators.CashValidator.CashValidator;

namespace Galdelin.Kiosk.Tests.Validators;

using Validators = global::Interfaces.CashValidator.Enums.Validators;

/// <summary>
/// The factory PaymentsReceiver.InitializeValidator calls: it tries the kinds the settings' mask
/// names in its fixed order, or the null validator when the settings allow work without one.
/// </summary>
[Collection("Validators")]
public class ValidatorFactoryTests
{
    [Fact]
    public void All_kinds_are_tried_in_order_until_the_device_answers()
    {
        ValidatorHost.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        using Device device = Device.Create("cashcode");
        device.Start("/dev/ttyS96");
        var failed = 0;

        // All asks the factory to try every kind; each failed attempt calls afterError once.
        ICashValidator validator = ValidatorHost.Create(Validators.All, "/dev/ttyS96", new BlockingCollection<string>(), _ => failed++);
        try
        {
            Assert.Equal(Validators.CashCode, validator.ValidatorType);
            Assert.Equal("CashCode SM-UA1015", validator.PartNumber);
            Assert.Equal("41KS00000042", validator.SerialNumber);
            // Two kinds failed before CashCode answered.
            Assert.Equal(2, failed);
        }
        finally
        {
            validator.Close();
        }
    }

    [Fact]
    public void No_answering_device_ends_in_NotFound_after_every_kind_failed()
    {
        ValidatorHost.Settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        var failed = 0;

        // No device is started on ttyS90, so no kind can answer.
        var error = Assert.Throws<ValidatorException>(() =>
            ValidatorHost.Create(Validators.All, "/dev/ttyS90", new BlockingCollection<string>(), _ => failed++));

        Assert.Equal(ValidatorStatusCode.NotFound, error.ValidatorStatusCode);
        // One failure per kind: five kinds in All.
        Assert.Equal(5, failed);
    }

    [Fact]
    public void Without_a_validator_allowed_the_null_validator_works_with_no_device()
    {
        var settings = ValidatorHost.Settings.ValidatorSettings;
        // Shared setting; put back to false in finally.
        settings.AllowWorkWithOutValidator = true;
        try
        {
            var events = new BlockingCollection<string>();
            // Even with CashCode asked for and no device, the factory returns the null validator.
            ICashValidator validator = ValidatorHost.Create(Validators.CashCode, "/dev/ttyS90", events);
            validator.Enable(true);

            Assert.Equal("NullValidator v1.0", validator.PartNumber);
            Assert.Equal("NullPort", validator.PortName);
            // The null validator reports init, disabled and idle in this order across its creation
            // and Enable.
            Assert.Equal(new[] { "initializing", "disabled", "idling" }, events.ToArray());
            Assert.Equal(ValidatorState.Idling, validator.CurrentState);
        }
        finally
        {
            settings.AllowWorkWithOutValidator = false;
        }
    }
}
