/*
 * STAND-IN for the pcsc-sharp library (PCSC, PCSC.Utils, PCSC.Iso7816), which no registry serves:
 * the members the NFC card reader (021, NfcReader) calls, written over the PC/SC library of the
 * system (libpcsclite, talking to Debian's pcscd). SCardContext lists the readers and waits for a
 * card to come or go; SCardReader connects to the card in a reader, exchanges APDUs and runs a
 * transaction. ResponseApdu splits a card's answer into its data and status words.
 * On Linux the PC/SC DWORD and LONG are 64-bit, so they are nint/nuint here.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    /// <summary>PC/SC return codes (the SCARD_ values of the PC/SC specification).</summary>
    public enum SCardError : uint
    {
        Success = 0,
        Cancelled = 0x80100002,
        InvalidHandle = 0x80100003,
        InvalidParameter = 0x80100004,
        InsufficientBuffer = 0x80100008,
        UnknownReader = 0x80100009,
        Timeout = 0x8010000A,
        SharingViolation = 0x8010000B,
        NoSmartcard = 0x8010000C,
        ProtocolMismatch = 0x8010000F,
        NotTransacted = 0x80100016,
        ReaderUnavailable = 0x80100017,
        NoService = 0x8010001D,
        NoReadersAvailable = 0x8010002E,
        UnresponsiveCard = 0x80100066,
        UnpoweredCard = 0x80100067,
        ResetCard = 0x80100068,
        RemovedCard = 0x80100069,
    }

    /// <summary>What happens to the card when a connection or transaction ends.</summary>
    public enum SCardReaderDisposition
    {
        Leave = 0,
        Reset = 1,
        Unpower = 2,
        Eject = 3,
    }

    [Flags]
    public enum SCardState
    {
        Unaware = 0,
        Changed = 0x2,
        Unavailable = 0x8,
        Empty = 0x10,
        Present = 0x20,
    }

    public interface ISCardReader
    {
        bool IsConnected { get; }

        SCardError BeginTransaction();

        SCardError EndTransaction(SCardReaderDisposition disposition);

        /// <summary>Sends one command APDU and returns the card's whole answer in response.</summary>
        SCardError Transmit(byte[] command, out byte[] response);
    }

    internal static class NativeMethods
    {
        private const string Library = "libpcsclite.so.1";

        [DllImport(Library)]
        internal static extern nint SCardEstablishContext(nuint scope, nint reserved1, nint reserved2, out nint context);

        [DllImport(Library)]
        internal static extern nint SCardReleaseContext(nint context);

        [DllImport(Library)]
        internal static extern nint SCardCancel(nint context);

        [DllImport(Library)]
        internal static extern nint SCardListReaders(nint context, byte[] groups, byte[] readers, ref nuint readersLength);

        [DllImport(Library)]
        internal static extern nint SCardGetStatusChange(nint context, nuint timeout, [In, Out] ReaderState[] states, nuint count);

        [DllImport(Library)]
        internal static extern nint SCardConnect(nint context, string reader, nuint shareMode, nuint protocols, out nint card, out nuint activeProtocol);

        [DllImport(Library)]
        internal static extern nint SCardDisconnect(nint card, nuint disposition);

        [DllImport(Library)]
        internal static extern nint SCardBeginTransaction(nint card);

        [DllImport(Library)]
        internal static extern nint SCardEndTransaction(nint card, nuint disposition);

        [DllImport(Library)]
        internal static extern nint SCardTransmit(nint card, ref IoRequest sendPci, byte[] send, nuint sendLength, nint receivePci, byte[] receive, ref nuint receiveLength);

        [DllImport(Library)]
        internal static extern nint SCardGetAttrib(nint card, nuint attribute, byte[] value, ref nuint valueLength);

        internal static SCardError ToError(nint code) => (SCardError)(uint)code;

        [StructLayout(LayoutKind.Sequential)]
        internal struct IoRequest
        {
            public nuint Protocol;
            public nuint Length;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct ReaderState
        {
            public string Reader;
            public nint UserData;
            public nuint CurrentState;
            public nuint EventState;
            public nuint AtrLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] Atr;
        }
    }

    /// <summary>A connection to pcscd (SCardEstablishContext with the system scope).</summary>
    public sealed class SCardContext : IDisposable
    {
        private const nuint SystemScope = 2;

        public nint Handle { get; private set; }

        public bool IsValid => Handle != 0;

        public SCardError Establish()
        {
            var error = NativeMethods.ToError(NativeMethods.SCardEstablishContext(SystemScope, 0, 0, out var handle));
            Handle = error == SCardError.Success ? handle : 0;
            return error;
        }

        /// <summary>The names of the readers pcscd knows; empty when there is none.</summary>
        public string[] GetReaders()
        {
            nuint length = 0;
            if (NativeMethods.ToError(NativeMethods.SCardListReaders(Handle, null, null, ref length)) != SCardError.Success)
            {
                return [];
            }

            var buffer = new byte[(int)length];
            if (NativeMethods.ToError(NativeMethods.SCardListReaders(Handle, null, buffer, ref length)) != SCardError.Success)
            {
                return [];
            }

            return Encoding.ASCII.GetString(buffer, 0, (int)length).Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Waits up to timeout for the reader's state to differ from currentState (Unaware at first,
        /// then the last eventState), and returns the new state; Timeout when nothing changed,
        /// Cancelled after Cancel. The state's upper 16 bits count the reader's card events.
        /// </summary>
        public SCardError GetStatusChange(string reader, SCardState currentState, TimeSpan timeout, out SCardState eventState)
        {
            var states = new[]
            {
                new NativeMethods.ReaderState { Reader = reader, CurrentState = (nuint)(uint)currentState, Atr = new byte[33] }
            };
            var error = NativeMethods.ToError(NativeMethods.SCardGetStatusChange(Handle, (nuint)timeout.TotalMilliseconds, states, 1));
            eventState = (SCardState)(int)(uint)states[0].EventState & ~SCardState.Changed;
            return error;
        }

        /// <summary>Ends a GetStatusChange that is waiting.</summary>
        public void Cancel()
        {
            if (IsValid)
            {
                NativeMethods.SCardCancel(Handle);
            }
        }

        public void Dispose()
        {
            if (IsValid)
            {
                NativeMethods.SCardReleaseContext(Handle);
                Handle = 0;
            }
        }
    }

    /// <summary>The card in one reader, connected in shared mode with T=0 or T=1.</summary>
    public sealed class SCardReader(SCardContext context) : ISCardReader, IDisposable
    {
        private const nuint SharedMode = 2;
        private const nuint DirectMode = 3;
        private const nuint AnyProtocol = 1 | 2;
        private const nuint VendorIfdSerialNumber = 0x10103;

        private nint _card;
        private nuint _protocol;

        public bool IsConnected => _card != 0;

        public SCardError Connect(string reader)
        {
            var error = NativeMethods.ToError(NativeMethods.SCardConnect(context.Handle, reader, SharedMode, AnyProtocol, out var card, out var protocol));
            if (error == SCardError.Success)
            {
                _card = card;
                _protocol = protocol;
            }

            return error;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            if (!IsConnected)
            {
                return SCardError.InvalidHandle;
            }

            var error = NativeMethods.ToError(NativeMethods.SCardDisconnect(_card, (nuint)disposition));
            _card = 0;
            return error;
        }

        public SCardError BeginTransaction() => NativeMethods.ToError(NativeMethods.SCardBeginTransaction(_card));

        public SCardError EndTransaction(SCardReaderDisposition disposition)
            => NativeMethods.ToError(NativeMethods.SCardEndTransaction(_card, (nuint)disposition));

        public SCardError Transmit(byte[] command, out byte[] response)
        {
            var pci = new NativeMethods.IoRequest { Protocol = _protocol, Length = (nuint)Marshal.SizeOf<NativeMethods.IoRequest>() };
            var buffer = new byte[65538];
            nuint length = (nuint)buffer.Length;
            var error = NativeMethods.ToError(NativeMethods.SCardTransmit(_card, ref pci, command, (nuint)command.Length, 0, buffer, ref length));
            response = error == SCardError.Success ? buffer[..(int)length] : [];
            return error;
        }

        /// <summary>
        /// Connects to the reader itself, with or without a card (direct mode), for GetReaderSerialNumber.
        /// </summary>
        public SCardError ConnectDirect(string reader)
        {
            var error = NativeMethods.ToError(NativeMethods.SCardConnect(context.Handle, reader, DirectMode, 0, out var card, out _));
            if (error == SCardError.Success)
            {
                _card = card;
            }

            return error;
        }

        /// <summary>The reader's serial number attribute, or null when the reader has none.</summary>
        public string GetReaderSerialNumber()
        {
            nuint length = 256;
            var buffer = new byte[(int)length];
            return NativeMethods.ToError(NativeMethods.SCardGetAttrib(_card, VendorIfdSerialNumber, buffer, ref length)) == SCardError.Success
                ? Encoding.ASCII.GetString(buffer, 0, (int)length).TrimEnd('\0')
                : null;
        }

        public void Dispose()
        {
            if (IsConnected)
            {
                Disconnect(SCardReaderDisposition.Leave);
            }
        }
    }
}

namespace PCSC.Utils
{
    public static class SCardHelper
    {
        /// <summary>The error's name and its PC/SC code, e.g. "NoSmartcard (0x8010000C)".</summary>
        public static string StringifyError(SCardError error) => $"{error} (0x{(uint)error:X8})";
    }
}

namespace PCSC.Iso7816
{
    /// <summary>The cases of ISO/IEC 7816-3 for a command APDU: with or without data and expected answer.</summary>
    public enum IsoCase
    {
        Case1,
        Case2Short,
        Case3Short,
        Case4Short,
        Case2Extended,
        Case3Extended,
        Case4Extended,
    }

    /// <summary>First status byte of a card's answer (ISO/IEC 7816-4).</summary>
    public enum SW1Code : byte
    {
        NormalDataResponse = 0x61,
        WarningNVDataNotChanged = 0x62,
        WarningNVDataChanged = 0x63,
        ExecutionErrorNVDataNotChanged = 0x64,
        ExecutionErrorNVDataChanged = 0x65,
        SecurityError = 0x66,
        ErrorWrongLength = 0x67,
        ErrorClassFunctionsNotSupported = 0x68,
        ErrorCommandNotAllowed = 0x69,
        ErrorWrongParameters = 0x6A,
        ErrorWrongParametersP1P2 = 0x6B,
        ErrorWrongLengthLe = 0x6C,
        ErrorInstructionNotSupported = 0x6D,
        ErrorClassNotSupported = 0x6E,
        ErrorNoPreciseDiagnosis = 0x6F,
        Normal = 0x90,
    }

    /// <summary>A card's answer: the data, then the two status bytes SW1 and SW2.</summary>
    public class ResponseApdu(byte[] response)
    {
        public byte SW1 => response.Length >= 2 ? response[^2] : (byte)0;

        public byte SW2 => response.Length >= 2 ? response[^1] : (byte)0;

        public byte[] GetData() => response.Length > 2 ? response[..^2] : [];
    }
}
