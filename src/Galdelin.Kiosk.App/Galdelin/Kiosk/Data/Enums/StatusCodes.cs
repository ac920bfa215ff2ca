/*
 * Payment status codes from -1 to 30, with every number from 0 to 30 used once. StatusCodesGroups
 * reads CancelRequired and Canceled, and PaymentStatus repeats every name and number here. A
 * change to this enum therefore leaves PaymentStatus out of step unless the same change is made
 * there.
 */
namespace Galdelin.Kiosk.Data.Enums;

/// <summary>
/// Members from 9 onward carry XML summaries, which show in IntelliSense, while 0 to 8 use plain
/// line comments, which do not.
/// </summary>
public enum StatusCodes
{
    /// <summary>
    /// Unknown sits below zero, so a zero-initialized StatusCodes value reads as OpenedOnKiosk.
    /// </summary>
    Unknown = -1,
    //Открыт на терминале. Ожидает совершения платежа. Запись существует, пока платёж не будет закрыт на терминале (5.6.1).
    // Терминал запрашивает новый статус для данного платежа в ПЧ один раз в 10 секунд. В ответ на первый запрос, если платёж не найден, ПЧ возвращает статус 0, иначе он возвращает текущий статус платежа.
    OpenedOnKiosk = 0,
    ClosedOnKiosk = 1, // Закрыт на терминале

    //Получен. Ожидает обработки. Запись существует до обработки платежа службой обработки.
    //ПЧ создает новую запись со статусом 2 при создании платежа.
    //Служба обработки ищет запись со статусом 2. 
    Received = 2,
    //Готов к обработке. После обработки получит статус Обработан или Обработан с ошибкой.
    //Служба обработки переводит платёж со статусом 2 в статус 3
    ReadyForProcessing = 3,
    //В очереди.
    //Первый вызов для СПС платежа. Для тех, которые напрямую не обращаются к СПС служба переводит в 3.
    PlacedToQueue = 4,

    //Выполняется повторная обработка
    Processing = 5,
    //Обработанные неуспешно, но по которым делается повторная попытка
    ProcessedWithErrorReadyToReprocess = 6,

    //Обработанный с ошибкой
    ProcessedWithError = 7,
    //Обработанный успешно
    SuccessfullyProcessed = 8,

    /// <summary>
    /// P,F,V платеж готовый к повторной обработке
    /// </summary>
    ReadyToReprocess = 9,

    /// <summary>
    /// P платеж готов к получению статуса
    /// </summary>
    ReadyToGetStatus = 10,


    /// <summary>
    /// CancelRequired (11) and Canceled (12) are the pair that StatusCodesGroups.CancelStatusCodes
    /// returns as ints, in the order 12 then 11.
    /// </summary>
    CancelRequired = 11,
    Canceled = 12,

    KioskAdjustment = 13,//Сформирована настройка выдачи сдачи
    ManualAnalysis = 14,//На ручном разборе
    /// <summary>
    /// BlockedOnXml (15) and BlockedOnKiosk (16) are separate from the later blocked state
    /// RefillAllowed (19).
    /// </summary>
    BlockedOnXml = 15,//Заблокирован. Выявлена некорректная подпись xml
    BlockedOnKiosk = 16,//Заблокирован. Терминал находится в блокировке

    /// <summary>
    /// Ожидание получения наличных
    /// </summary>
    WaitingForMoney = 17,
    /// <summary>
    /// Проверка реквизитов
    /// </summary>
    CheckingRequisites = 18,
    /// <summary>
    /// Заблокирован. К платежу разрешен возврат денежных средств.
    /// </summary>
    RefillAllowed = 19,
    /// <summary>
    /// Не найден подписчик по заданному телефону (телефон)
    /// </summary>
    SubscriberNotFound = 20,
    /// <summary>
    /// Не получены денежные средства
    /// </summary>
    MoneyNotReceived = 21,
    /// <summary>
    /// Выставлена критическая ошибка по платежу
    /// </summary>
    SetToCriticalError = 22,
    /// <summary>
    /// Выставлен статус "Обработан"
    /// </summary>
    SetToProcessed = 23,

    /// <summary>
    /// Проверка платежа
    /// </summary>
    SuspicionOfFraud = 24,

    /// <summary>
    /// Лимиты
    /// </summary>
    LimitsOccurred = 25,

    /// <summary>
    /// Фрод
    /// </summary>
    FraudDetected = 26,

    /// <summary>
    /// FinMonitoring
    /// </summary>
    FinMonitoring = 27,

    /// <summary>
    /// Fraud
    /// </summary>
    Fraud = 28,

    /// <summary>
    /// Refund
    /// </summary>
    Refund = 29,

    /// <summary>
    /// Fishing
    /// </summary>
    Fishing = 30,
}
