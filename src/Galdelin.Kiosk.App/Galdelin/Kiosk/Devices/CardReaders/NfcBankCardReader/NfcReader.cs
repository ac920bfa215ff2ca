/*
 * The contactless bank card reader (INfcReader) over PC/SC: the first reader pcscd lists. Open
 * connects to pcscd and starts watching that reader; a card put on it is read with
 * ReaderOperations.GetPan and the result, a card or the reason none was read, is raised as
 * CardInserted; taking the card away raises CardRemoved. Close stops the watch and the
 * connection. The model is the reader's name and the serial its serial number attribute, empty
 * when the reader has none.
 */
using Interfaces;
using Interfaces.Device.Readers.Nfc;
using Microsoft.Extensions.Logging;
using PCSC;
using PCSC.Utils;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader;

public sealed class NfcReader(ILogger<NfcReader> logger) : INfcReader
{
    private static readonly TimeSpan WatchPeriod = TimeSpan.FromSeconds(1);

    private readonly object _sync = new();
    private SCardContext _context;
    private string _readerName;
    private string _serial;
    private CancellationTokenSource _stop;
    private Task _watch;

    public bool IsInitialized => _watch is { IsCompleted: false };

    public bool? IsFound { get; set; }

    public event EventHandler<CommandResult<CardData>> CardInserted;

    public event EventHandler CardRemoved;

    public bool Open()
    {
        lock (_sync)
        {
            if (IsInitialized)
            {
                return true;
            }

            var context = new SCardContext();
            try
            {
                var error = context.Establish();
                var readers = error == SCardError.Success ? context.GetReaders() : [];
                if (readers.Length == 0)
                {
                    logger.LogWarning($"NFC: no PC/SC reader ({SCardHelper.StringifyError(error)})");
                    context.Dispose();
                    return false;
                }

                _context = context;
                _readerName = readers[0];
                _serial ??= ReadSerial();
            }
            catch (DllNotFoundException e)
            {
                logger.LogWarning($"NFC: PC/SC library missing: {e.Message}");
                return false;
            }

            _stop = new CancellationTokenSource();
            var token = _stop.Token;
            _watch = Task.Run(() => Watch(token));
            logger.LogInformation($"NFC: watching {_readerName}");
            return true;
        }
    }

    public string GetModel() => _readerName;

    public string GetSerial() => _serial ?? string.Empty;

    public void Close()
    {
        lock (_sync)
        {
            if (_context is null)
            {
                return;
            }

            _stop.Cancel();
            _context.Cancel();
            // A CardInserted or CardRemoved handler may close the reader from the watch itself.
            if (Task.CurrentId != _watch.Id)
            {
                _watch.Wait();
            }

            _context.Dispose();
            _context = null;
        }
    }

    public void Dispose() => Close();

    private string ReadSerial()
    {
        using var reader = new SCardReader(_context);
        return reader.ConnectDirect(_readerName) == SCardError.Success ? reader.GetReaderSerialNumber() : null;
    }

    private void Watch(CancellationToken token)
    {
        var state = SCardState.Unaware;
        while (!token.IsCancellationRequested)
        {
            var error = _context.GetStatusChange(_readerName, state, WatchPeriod, out var newState);
            if (error is SCardError.Timeout or SCardError.Cancelled)
            {
                continue;
            }

            if (error != SCardError.Success)
            {
                // The reader or pcscd went away: look again after a pause.
                logger.LogWarning($"NFC: {SCardHelper.StringifyError(error)}");
                token.WaitHandle.WaitOne(WatchPeriod);
                state = SCardState.Unaware;
                continue;
            }

            var wasPresent = state.HasFlag(SCardState.Present);
            // A card taken away and another put on while the last one was handled: still present,
            // but the reader's event count (the upper 16 bits) has moved on.
            var swapped = wasPresent && newState.HasFlag(SCardState.Present) && (int)newState >> 16 != (int)state >> 16;
            state = newState;
            if (swapped)
            {
                CardRemoved?.Invoke(this, EventArgs.Empty);
            }

            if (newState.HasFlag(SCardState.Present) && (!wasPresent || swapped))
            {
                ReadCard();
            }
            else if (!newState.HasFlag(SCardState.Present) && wasPresent)
            {
                CardRemoved?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void ReadCard()
    {
        CommandResult<CardData> result;
        using (var reader = new SCardReader(_context))
        {
            var error = reader.Connect(_readerName);
            result = error == SCardError.Success
                ? new ReaderOperations(reader).GetPan()
                : new CommandResult<CardData>($"Connect {SCardHelper.StringifyError(error)}", OperationResult.DeviceFailure);
        }

        var number = result.Value?.Number;
        logger.LogInformation(number is { Length: > 4 }
            ? $"NFC: card *{number[^4..]} valid till {result.Value.ValidTill:yyyy-MM}"
            : $"NFC: no card number: {result.Result} {result.Description}");
        CardInserted?.Invoke(this, result);
    }
}
