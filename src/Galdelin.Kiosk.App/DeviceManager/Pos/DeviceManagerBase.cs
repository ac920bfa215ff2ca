/*
 * Runs a caller's command against the device held by an IDeviceSearchManager on an open
 * connection. An already initialized device gets the command directly. Otherwise the port is
 * opened, the command runs and the port is closed again unless the caller says not to. Derived
 * managers pass terminal calls as delegates and read the out flag to learn whether the command
 * reached the device.
 */
using Microsoft.Extensions.Logging;
using System;
using Interfaces.Device;
using MediatR;

namespace DeviceManager.Pos;

public abstract class DeviceManagerBase<TDevice>(
    ILogger<TDevice> _logger,
    IMediator? mediator,
    IDeviceSearchManager<TDevice> deviceManager)
    where TDevice : IDevice
{
    protected readonly ILogger<TDevice> Logger = _logger;

    protected readonly IDeviceSearchManager<TDevice> DeviceManager = deviceManager;
    protected readonly IMediator? Mediator = mediator;

    /// <summary>
    /// sent tells whether the command was invoked. errorResult is returned only when Open reports
    /// false; an exception thrown inside the try is logged and ends in default(T) instead.
    /// </summary>
    protected T SendCommand<T>(Func<T> command,
        out bool sent,
        T errorResult = default,
        bool closePort = true)
    {
        sent = false;

        TDevice d = DeviceManager.Device;

        // An already initialized device runs the command outside the try, so its exceptions reach
        // the caller and the port is never closed here.
        if (d.IsInitialized)
        {
            sent = true;
            return command.Invoke();
        }

        try
        {
            sent = DeviceManager.Open();

            return sent
                ? command.Invoke()
                : errorResult;
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }
        finally
        {
            if (sent && closePort)
            {
                DeviceManager.Close();
            }
        }

        return default;
    }

    protected void SendCommand(Action command, out bool sent, bool closePort = true)
    {
        sent = false;

        if (DeviceManager.Device.IsInitialized)
        {
            command.Invoke();
            sent = true;
            return;
        }

        try
        {
            sent = DeviceManager.Open();
            if (sent)
            {
                command.Invoke();
            }
        }
        catch (Exception e)
        {
            Logger.LogError(e, e.Message);
        }
        finally
        {
            if (sent && closePort)
            {
                DeviceManager.Close();
            }
        }
    }
}
