/*
 * Contracts for a message response carrying a NeedEndPoll flag and for a push poll request
 * carrying one PayId and a sequence of PayIds.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    public interface IBaseMessageResponse
    {
        /// <summary>
        /// Флаг, остановить отображение опроса
        /// </summary>
        bool NeedEndPoll { get; set; }
    }

    public interface IBasePollPushRequest
    {
        /// <summary>
        /// The public modifier on interface members is allowed in current C# and changes nothing
        /// here.
        /// </summary>
        public long PayId { get; set; }
        public IEnumerable<long> PayIds { get; set; }
    }
}
