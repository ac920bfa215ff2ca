namespace Interfaces;

/// <summary>
/// Причина выхода из Kiosk Agent
/// </summary>
public enum ExitReason
{
    /// <summary>
    /// Причина выхода не указана
    /// </summary>
    Unspecified = 0,
    
    /// <summary>
    /// Перезапустить агент без перезагрузки операционной системы
    /// </summary>
    Restart = 1,
    
    /// <summary>
    /// Перезагрузить операционную систему
    /// </summary>
    OsReboot = 2,

    /// <summary>
    /// Other name of OsReboot (reboot after a long loss of the server connection)
    /// </summary>
    ReloadRequest = OsReboot,
    
    /// <summary>
    /// Выключить операционную систему
    /// </summary>
    OsShutdown = 3,
    
    /// <summary>
    /// Выключить операционную систему и включить её через конкретное время
    /// </summary>
    OsShutdownAndWakeUpOnTime = 4,

    /// <summary>
    /// Other name of OsShutdownAndWakeUpOnTime (the BIOS restart after a loss of connection)
    /// </summary>
    RestartBIOS = OsShutdownAndWakeUpOnTime,
    
    /// <summary>
    /// Выключить ос и запустить с задержкой
    /// </summary>
    ShutdownWithDelayStart = 5,
    
    /// <summary>
    /// Перезапуск после обновлений
    /// </summary>
    RestartAfterUpdate = 6,
    
    /// <summary>
    /// Критическая ошибка агента после которой из кода не восстановиться
    /// </summary>
    FatalError = 10,

    /// <summary>
    /// Other names, as the watchdog's commands (KioskCommands) and the health service give them.
    /// Restart of the app: Start, StartTaskWorkerStop, UserExit; after an update: Update; after an
    /// error: Exception, ExceptionFatal, ExceptionMain, UnhandledTaskException; OS reboot: Reboot;
    /// the app only stops: Shutdown.
    /// </summary>
    Start = Restart,
    StartTaskWorkerStop = Restart,
    UserExit = Restart,
    Update = RestartAfterUpdate,
    Exception = FatalError,
    ExceptionFatal = FatalError,
    ExceptionMain = FatalError,
    UnhandledTaskException = FatalError,
    Reboot = OsReboot,
    Shutdown = Unspecified
}
