/*
 * Shape of a poll-or-push message response, extending IBaseMessageResponse with client
 * confirmation data.
 */
using System.Collections.Generic;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    public interface IBasePollPushResponce : IBaseMessageResponse
    {
        bool ClientConfirmed { get; set; }

        long ClientCnsId { get; set; }

        bool NeedSelectOtherMethod { get; set; }

        /// <summary>
        /// Get-only, so callers fill the list in place rather than replace it.
        /// </summary>
        List<Variable> Variables { get; }
    }
}
