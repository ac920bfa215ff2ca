/*
 * Channel a code was sent through, where Unknown is 0 and Telegram is 1.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification
{
    public enum CodeSender
    {
        /// <summary>
        /// Не определено
        /// </summary>
        Unknown = 0,

        Telegram = 1,
    }
}
