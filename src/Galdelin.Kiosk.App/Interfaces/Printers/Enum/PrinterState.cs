/*
 * Codes for printer status as reported by the printer or by the system print queue, plus cover,
 * paper sensor, alignment and error type values. Most of these enums are plain codes, while
 * PaperSensorState and ErrorType are bit flags that combine. Several enums start at 1, so a field
 * left at 0 matches none of their members.
 */
using System;

namespace Interfaces.Printers.Enum
{
    /// <summary>
    /// Values run from Unknown at 0 to None at 12, and None is a separate code from NoError at 2.
    /// </summary>
    public enum ErrorState
    {
        // 
        // Summary:
        //     The information in the Printer Error element is unknown.
        Unknown = 0,
        //
        // Summary:
        //     Some error condition that is not enumerated in a future version of this enumeration
        //     condition exists.
        Other = 1,
        //
        // Summary:
        //     There is no error condition.
        NoError = 2,
        //
        // Summary:
        //     There is a low paper condition.
        LowPaper = 3,
        //
        // Summary:
        //     There is a no paper condition.
        NoPaper = 4,
        //
        // Summary:
        //     There is a low toner condition.
        LowToner = 5,
        //
        // Summary:
        //     There is a no toner condition.
        NoToner = 6,
        //
        // Summary:
        //     There is a door open condition.
        DoorOpen = 7,
        //
        // Summary:
        //     There is a jammed printer condition.
        Jammed = 8,
        //
        // Summary:
        //     The printer is offline.
        Offline = 9,
        //
        // Summary:
        //     The Printer condition warrants a service call.
        ServiceRequested = 10,
        //
        // Summary:
        //     There is an output bin full condition.
        OutputBinFull = 11,
        None = 12
    }

    /// <summary>
    /// Starts at 1, so default(PrinterStatus) is 0, which has no name; Idle is 3.
    /// </summary>
    public enum PrinterStatus
    {
        // 
        // Summary:
        //     Other state, not specified in this table.
        Other = 1,
        //
        // Summary:
        //     Unknown state.
        Unknown = 2,
        //
        // Summary:
        //     Idle. The device is ready to perform operation (printing).
        Idle = 3,
        //
        // Summary:
        //     Printing.
        Printing = 4,
        //
        // Summary:
        //     Warmup. The device is powered up, but not node is ready yet.
        Warmup = 5,
        //
        // Summary:
        //     Device is in the state of printing buffered data, but the process is temporarily
        //     stopped.
        StoppedPrinting = 6,
        //
        // Summary:
        //     User selects the device to be offline.
        Offline = 7
    }

    /// <summary>
    /// CoverStateClose is 0, so a new value reads as closed.
    /// </summary>
    public enum CoverState
    {
        CoverStateClose,
        CoverStateOpen,
        // The names the drivers and the payment receiver use.
        Close = CoverStateClose,
        Closed = CoverStateClose,
        Open = CoverStateOpen,
        Opened = CoverStateOpen
    }

    /// <summary>
    /// Bits combine: paper near its end that is still in the presenter is 1 | 4 = 5, and PaperOut
    /// is tested with HasFlag or a mask of 2.
    /// </summary>
    [Flags]
    public enum PaperSensorState
    {
        PaperSensorStateNormal = 0,
        PaperSensorStatePaperNearEnd = 1,
        PaperSensorStatePaperOut = 2,
        PaperSensorStatePaperInPresenter = 4,
        // The names the drivers use; Corrupted is a paper fault of its own.
        None = PaperSensorStateNormal,
        Ok = PaperSensorStateNormal,
        More = PaperSensorStateNormal,
        NearEnd = PaperSensorStatePaperNearEnd,
        Low = PaperSensorStatePaperNearEnd,
        End = PaperSensorStatePaperOut,
        NoPaper = PaperSensorStatePaperOut,
        Out = PaperSensorStatePaperOut,
        InPresenter = PaperSensorStatePaperInPresenter,
        Corrupted = 8
    }

    /// <summary>
    /// PrinterStateIndefinite is 0 and so it is the default value.
    /// </summary>
    public enum PrinterState
    {
        PrinterStateIndefinite,
        PrinterStateOnline,
        PrinterStateOffline,
        // The names the drivers, the payment receiver and the service menu use: a printer that
        // can print is Online under every name, Error and Alarm are states of their own.
        Unknown = PrinterStateIndefinite,
        Undefined = PrinterStateIndefinite,
        None = PrinterStateIndefinite,
        Ready = PrinterStateOnline,
        Normal = PrinterStateOnline,
        Online = PrinterStateOnline,
        WORKING = PrinterStateOnline,
        NotReady = PrinterStateOffline,
        Error = 3,
        Alarm = 4
    }

    /// <summary>
    /// AlignTypeLeft is 0 and the default.
    /// </summary>
    public enum AlignType
    {
        AlignTypeLeft,
        AlignTypeCenter,
        AlignTypeRight,
        // The names the drivers use; the value is the ESC a argument.
        Left = AlignTypeLeft,
        Center = AlignTypeCenter,
        Centre = AlignTypeCenter,
        Right = AlignTypeRight
    }

    /// <summary>
    /// Bits combine: an auto cutter fault that cannot be recovered is 0x1 | 0x4 = 0x5, and 0 is
    /// ErrorTypeIndefinite with no bit set.
    /// </summary>
    [Flags]
    public enum ErrorType
    {
        ErrorTypeIndefinite = 0,
        ErrorTypeAutoCutter = 0x1,
        ErrorTypePresenter = 0x2,
        ErrorTypeUnrecoverable = 0x4,
        ErrorTypeAutoRecovery = 0x8,
        // The names the drivers use, and the faults that have no bit above.
        NoError = ErrorTypeIndefinite,
        None = ErrorTypeIndefinite,
        NO = ErrorTypeIndefinite,
        NotDecidedYet = ErrorTypeIndefinite,
        AutoCutterError = ErrorTypeAutoCutter,
        CuttingError = ErrorTypeAutoCutter,
        Cutter = ErrorTypeAutoCutter,
        RequestedCutter = ErrorTypeAutoCutter,
        PresenterError = ErrorTypePresenter,
        UnrecoverableError = ErrorTypeUnrecoverable,
        FatalError = ErrorTypeUnrecoverable,
        AutoRecoveryError = ErrorTypeAutoRecovery,
        Jam = 0x10,
        PaperJam = Jam,
        MechanismE = 0x20,
        OverVoltageChangeReset = 0x40,
        RequestedNVMemory = 0x80,
        ComunicationFailure = 0x100,
        // The payment receiver's names for the faults it logs.
        CutterOverheat = 0x200,
        LowVoltage = 0x400
    }

    public enum StatusCode
    {
        StatusOK,
        StatusError,
        StatusOpenError,
        StatusReadError,
        StatusWriteError,
        StatusNotFound,
        StatusTimeout,
        StatusSyntaxError,
        StatusCrcError,
        StatusInvalidParam,
        // The codes the printer drivers and ports raise.
        PortOpenError,
        CLOSE_PORT,
        READ_RESPONSE,
        WRITE_TO_PORT,
        PARAM_CANT_BE_NULL,
        CharacterSpacingOutOfRange,
        CommandIsEmpty,
        NoPaper,
        NotInstalled
    }

    /// <summary>
    /// Codes run from 1 to 19, and 0 is Unknown, the state of a printer not yet queried;
    /// PaperOut is 5 and Offline is 8.
    /// </summary>
    public enum WinPrinterState
    {
        Unknown = 0,
        Paused = 1,
        Error = 2,
        PendingDeletion = 3,
        PaperJam = 4,
        PaperOut = 5,
        ManualFeed = 6,
        PaperProblem = 7,
        Offline = 8,
        IOActive = 9,
        Busy = 10,
        Printing = 11,
        OutputBinFull = 12,
        NotAvailable = 13,
        Waiting = 14,
        Processing = 15,
        Initialization = 16,
        WarmingUp = 17,
        TonerLow = 18,
        NoToner = 19
    }

    /// <summary>
    /// Codes run from 1 to 18. The first seven share numbers with PrinterStatus, for example Idle 3
    /// and Offline 7, while Paused is 8.
    /// </summary>
    public enum ExtendedPrinterStatus
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        WarmingUp = 5,
        StoppedPrinting = 6,
        Offline = 7,
        Paused = 8,
        Error = 9,
        Busy = 10,
        NotAvailable = 11,
        Waiting = 12,
        Processing = 13,
        Initialization = 14,
        PowerSave = 15,
        PendingDeletion = 16,
        IOActive = 17,
        ManualFeed = 18
    }
}
