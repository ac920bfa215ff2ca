/*
 * Event data holding a read barcode's text and its type, both as strings.
 */
using System;

namespace Interfaces.BarcodeReader.Events
{
    public class BarcodeReadEventArgs : EventArgs
    {
        public string Data { get; set; }
        public string BarcodeType { get; set; }
    }
}
