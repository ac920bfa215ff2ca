/*
 * Handles cash collection from kiosk cassettes in local, remote and cash-desk forms, each
 * returning an EncashResult. TryAcquireExclusiveAsync takes a timeout and hands back an
 * IDisposable, so a caller can hold the collection lock across several operations and release it
 * by disposing. Local collection carries the user's id, name and login, a flag for collecting
 * without a cassette, print and partial flags, and an optional callback invoked before receipt
 * printing. Remote collection needs only the user id and the partial flag. Receipt printing has
 * one overload for the latest receipt and one for a given cassette id, and the email receipt is
 * built as a string for a given cassette. The print and email methods are synchronous and return
 * plain values, while all collection methods are asynchronous.
 */
namespace Interfaces
{
    /// <summary>
    /// Интерфейс для работы с кассетами и инкассацией
    /// </summary>
    public interface IEncashmentManager
    {
        /// <summary>
        /// Асинхронно захватить блокировку инкассации сразу для нескольких операций
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<IDisposable> TryAcquireExclusiveAsync(TimeSpan timeout, CancellationToken token = default);
        /// <summary>
        /// Асинхронно выполнить дистанционную инкассацию
        /// </summary>
        /// <param name="userId">UserID пользователя в Kiosk DB</param>
        /// <param name="isPartialEncashment"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<EncashResult> PerformRemoteEncashmentAsync(int userId, bool isPartialEncashment = false, CancellationToken token = default);

        /// <summary>
        /// Асинхронно выполнить инкассацию
        /// </summary>
        /// <param name="userId">UserID пользователя в Kiosk DB</param>
        /// <param name="userName">Пользовательское имя</param>
        /// <param name="userLogin">Пользовательский логин</param>
        /// <param name="encashWithoutCassette">Инкассация без кассеты</param>
        /// <param name="printEncashmentCheck">Нужно напечать чек?</param>
        /// <param name="isPartialEncashment">Частичная инкассация?</param>
        /// <param name="preparePrintRecript">Подготовка печати</param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<EncashResult> PerformEncashmentAsync(int userId, string userName, string userLogin, bool encashWithoutCassette, bool printEncashmentCheck = true, bool isPartialEncashment = false, Action preparePrintRecript = null, CancellationToken token = default);

        /// <summary>
        /// Получить чек для отправки на почту
        /// </summary>
        /// <param name="cassetteId">Идентификатор кассеты</param>
        /// <param name="userId">UserID пользователя в Kiosk DB</param>
        /// <param name="userName">Пользовательское имя</param>
        /// <param name="userLogin">Пользовательский логин</param>
        /// <returns></returns>
        string GetEncashmentCheckForEmail(long cassetteId, int userId, string userName, string userLogin);

        /// <summary>
        /// Напечатать последний инкассационный чек
        /// </summary>
        /// <param name="userId">UserID пользователя в Kiosk DB</param>
        /// <param name="userName">Пользовательское имя</param>
        /// <param name="userLogin">Пользовательский логин</param>
        /// <returns></returns>
        bool PrintEncashmentCheck(int userId, string userName, string userLogin);
        
        /// <summary>
        /// Печать чека инкассации
        /// </summary>
        /// <param name="userId">UserID пользователя в Kiosk DB</param>
        /// <param name="userName">Пользовательское имя</param>
        /// <param name="userLogin">Пользовательский логин</param>
        /// <param name="cassetteId">CassetteID кассеты в Kiosk DB</param>
        /// <returns></returns>
        bool PrintEncashmentCheck(int userId, string userName, string userLogin, long cassetteId);

        /// <summary>
        /// Cash-desk collection is keyed by an operation Guid rather than by user, unlike the local
        /// and remote methods.
        /// </summary>
        Task<EncashResult> PerformCashDeskEncashmentAsync(Guid operationId, CancellationToken token = default);
    }
}
