/*
 * Message returned while polling for client confirmation: the bank text, whether it is an error,
 * and flags telling the poller to stop or to send the user back to the default page.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    public class ClientConfirmationMessage : IBaseMessageResponse
    {
        /// <summary>
        /// Bank message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Flag showing that message is an error message
        /// </summary>
        public bool IsErrorMessage { get; set; }

        public bool NeedEndPoll { get; set; }

        /// <summary>
        /// Return user to bank selection page
        /// </summary>
        public bool ReturnToDefaultPage { get; set; }
    }
}
