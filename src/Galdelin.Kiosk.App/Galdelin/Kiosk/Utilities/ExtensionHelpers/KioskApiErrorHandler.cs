/*
 * Turns a KioskApiError into the message number the kiosk shows, using a single switch on its
 * StatusCode. Most codes map silently to their own number. The authorization failure, the server
 * error and any unrecognized code are also logged together with the raw response. Authorization
 * and server errors share message 1907, and every unmapped code becomes 1912.
 */
using Galdelin.Kiosk.Utilities.Common.DI;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.KioskApi;

namespace Galdelin.Kiosk.Utilities.ExtensionHelpers;

/// <summary>
/// Static class to create new error messages based on error api answer.
/// </summary>
public static class KioskApiErrorHandler {
    /// <summary>
    /// The logger is resolved once, when the class is first used, so DependencyManager must be able
    /// to supply an ILoggerFactory by then.
    /// </summary>
    private static readonly ILogger Logger = DependencyManager.Resolve<ILoggerFactory>()
        .CreateLogger(typeof(KioskApiErrorHandler));

    /// <summary>
    /// Extension method to map new created Kiosk Api status codes to MessageUids table; returns 1912 if no mapping found.
    /// Internal api error statuses will be written to log file via Logger.
    /// </summary>
    /// <param name="ex">Exception.</param>
    /// <returns>Error message UID or 1912 if error mapping not found.</returns>
    public static int GetApiErrorMessageUid(
        this Garvifen.BusinessObjects.KioskApi.KioskApiError ex) {
        // Only StatusCode chooses the result; RawResponse is read only for the log lines.
        switch (ex.StatusCode) {
            case ApiStatusCode.ObjectFoundInOurLocalDb:
                return 1900; // Абонента не вдалося знайти в базі
            case ApiStatusCode.CheckRestrictionsCanPay:
                return 1901; // Торгова точка заборонила робити прийом коштів цього надавача
            case ApiStatusCode.CheckRestrictionsRestrictionOrError:
                return 1902; // Помилка перевірки обмежень
            case ApiStatusCode.NotFoundOrContractIsBlocked:
                return 1903; // Аккаунт заборонено для оплати
            case ApiStatusCode.IncorrectRequestStructure:
                return 1904; // Передані некоректні параметри для запиту
            // Shares message 1907 with ServerApiError, so only the logged text tells the two cases
            // apart.
            case ApiStatusCode.ForbiddenKioskApi:
                // api can return 401 when spass key changed. we must send info to the support
                Logger.LogError(
                    $"STATUS CODE <{ex.StatusCode}>. Терминалу не удалось авторизироваться в Api. Response = <{ex.RawResponse}>");
                return 1907; // Поломка терминала; зверніться до підтримки (Помилка 1907/ApiStatusCode.ForbiddenKioskApi).
            case ApiStatusCode.NotFoundApi:
                return 1905; // Provider or http-method not found
            case ApiStatusCode.ServerApiError:
                // api can return 500 server error for unforeseen exceptions. we must send info to the support
                Logger.LogError(
                    $"STATUS CODE <{ex.StatusCode}>. Непредвиденная ошибка сервера Api. Response = <{ex.RawResponse}>");
                return 1907; // Поломка терминала; зверніться до підтримки (Помилка 1907/ApiStatusCode.ForbiddenKioskApi).
            case ApiStatusCode.EmptyResult:
                return 1906; // Помилка при роботі з БД; зверніться до підтримки (Помилка 1906/ApiStatusCode.EmptyResult).
            case ApiStatusCode.ObjectIsInBlacklist:
                return 2867; // Помилка! Абонент в чорному списку.
            case ApiStatusCode.LockForChangeExpressColumn_AnotherClientDoingTheSameAction:
                return 2998; // Рахунок заблоковано для зміни; користувач намагається зробити те саме й зараз.
            // Any status without its own case is logged and mapped to 1912, so an unknown code
            // still yields a message number.
            default:
                Logger.LogError(
                    $"STATUS CODE <{ex.StatusCode}>. Нераспознанный ответ от сервера Api. Response = <{ex.RawResponse}>");
                return 1912; // Невизначений ответ від сервера API (1912).
        }
    }
}
