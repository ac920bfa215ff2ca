/*
 * An NFC card reader device that is disposable and reports whether Open succeeded.
 */
using System;

namespace Interfaces.Device.Readers.Nfc
{
    public interface INfcReader : ICardReader, IDevice, IDisposable
    {
        bool Open();
    }
}
