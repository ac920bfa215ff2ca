/*
 * Event data holding a barcode reader's new and previous device status.
 */
using System;
using Interfaces.BarcodeReader.Enums;

namespace Interfaces.BarcodeReader.Events
{
    public class BarcodeReaderStatusChanged : EventArgs
    {
        /// <summary>
        /// The new status comes first and the old one second; both are DeviceStatus, so swapped
        /// arguments still compile.
        /// </summary>
        public BarcodeReaderStatusChanged(DeviceStatus status, DeviceStatus old)
        {
            DeviceStatus = status;
            OldValue = old;
        }

        public DeviceStatus DeviceStatus { get; set; }
        public DeviceStatus OldValue { get; set; }
    }
}
