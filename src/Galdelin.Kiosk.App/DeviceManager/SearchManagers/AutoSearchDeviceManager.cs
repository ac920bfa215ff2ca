/*
 * Probes a device through an auto-search builder and, if the probe succeeds, registers the device
 * in the kiosk's device records. Search and SearchAsync return true at once when the manager is
 * already initialized. Otherwise they call Open, read the model and serial from the builder's
 * device, log both, add the device to the kiosk device list and set its found flag. Open asks the
 * builder to open the device and sends one event-log request through the mediator, carrying either
 * DeviceOk or DeviceError. Every search path closes the builder in a finally block, and every
 * exception is logged and turned into a false result.
 */
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Data.Handlers.Requests.Kiosks;
using Interfaces.DB;
using Interfaces.Device;
using Interfaces.Device.Builders;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceManager.SearchManagers
{
    public class AutoSearchDeviceManager<T> : DeviceSearchManager<T> where T : IDevice
    {
        readonly ILogger<AutoSearchDeviceManager<T>> Logger;

        readonly IMediator _mediator;

        readonly IDBKioskDeviceManager _dbKioskDeviceManager;

        /// <summary>
        /// The same builder is also passed to the base constructor; Search, Open and Close all act
        /// on its Device.
        /// </summary>
        readonly IAutoSearchDeviceBuilder<T> _deviceBuilder;

        public AutoSearchDeviceManager(ILogger<AutoSearchDeviceManager<T>> logger, IAutoSearchDeviceBuilder<T> deviceBuilder, IMediator mediator, IDBKioskDeviceManager dbKioskDeviceManager) : base(deviceBuilder)
        {
            Logger = logger;

            _deviceBuilder = deviceBuilder;

            _mediator = mediator;

            _dbKioskDeviceManager = dbKioskDeviceManager;
        }


        /// <summary>
        /// Returns true when already initialized or when the device opened and was recorded, and
        /// false when opening failed or any step threw. Close runs on every one of these paths, the
        /// early true return included.
        /// </summary>
        public override bool Search()
        {
            try
            {
                if (IsInitialized)
                    return true;

                bool isOpened = Open();

                if (!isOpened)
                    return false;

                string model = _deviceBuilder.Device.GetModel();

                string serial = _deviceBuilder.Device.GetSerial();

                Logger.LogInformation($"Обнаружено устройство. Модель: {model}. Серийный номер {serial}");

                _dbKioskDeviceManager.AddToKioskDevices(_deviceBuilder.DeviceType, model, serial, _deviceBuilder.DeviceType.ToString());

                // isOpened is always true here, because the false case has already returned.
                _deviceBuilder.Device.IsFound = isOpened;

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);

                return false;
            }
            finally
            {
                Close();
            }
        }


        /// <summary>
        /// Follows the same steps as Search, but adds the device record with the async method; the
        /// open itself still goes through the blocking Open.
        /// </summary>
        public override async Task<bool> SearchAsync(CancellationToken token = default)
        {
            try
            {
                if (IsInitialized)
                    return true;

                bool isOpened = Open();

                if (!isOpened)
                    return false;

                string model = _deviceBuilder.Device.GetModel();

                string serial = _deviceBuilder.Device.GetSerial();

                Logger.LogInformation($"Обнаружено устройство. Модель: {model}. Серийный номер {serial}");

                await _dbKioskDeviceManager.AddToKioskDevicesAsync(_deviceBuilder.DeviceType, model, serial, _deviceBuilder.DeviceType.ToString());

                _deviceBuilder.Device.IsFound = isOpened;

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);

                return false;
            }
            finally
            {
                Close();
            }
        }


        public override bool Open(bool needPing = false)
        {
            try
            {
                bool isOpened;

                // A device that is already initialized counts as open, so the builder is not
                // called and no event is logged.
                if (_deviceBuilder.Device?.IsInitialized == true)
                    return true;

                isOpened = _deviceBuilder.Open();

                // Each real open attempt logs exactly one event. If sending that event throws, the
                // catch returns false even when the builder did open.
                _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, isOpened ? Galdelin.Kiosk.Data.Enums.EventCode.DeviceOk : Galdelin.Kiosk.Data.Enums.EventCode.DeviceError)).RunSync();

                return isOpened;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);

                return false;
            }
        }


        public override async Task<bool> OpenAsync(bool needPing = false, CancellationToken token = default)
        {
            try
            {
                bool isOpened;

                if (_deviceBuilder.Device?.IsInitialized == true)
                    return true;

                isOpened = _deviceBuilder.Open();

                await _mediator.Send(new AddEventLog(_deviceBuilder.EventSource, isOpened ? Galdelin.Kiosk.Data.Enums.EventCode.DeviceOk : Galdelin.Kiosk.Data.Enums.EventCode.DeviceError));

                return isOpened;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, ex.Message);

                return false;
            }
        }


        /// <summary>
        /// Called from the finally block of both search methods, so the builder is closed after
        /// every search.
        /// </summary>
        public override void Close()
        {
            _deviceBuilder.Close();
        }


        public override void CheckDevice(){}


        public override Task CheckDeviceAsync(CancellationToken token = default)
        {
            return Task.CompletedTask;
        }
    }
}
