/*
 * Poll response that adds client confirmation, a client id, a select-other-method flag and
 * variables to the end-poll flag.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll
{
    public interface IBasePollResponce : IBaseMessageResponse
    {
        bool ClientConfirmed { get; set; }
        long ClientCnsId { get; set; }
        bool NeedSelectOtherMethod { get; set; }
        /// <summary>
        /// Read-only, so implementers supply the list.
        /// </summary>
        List<Garvifen.BusinessObjects.Variable> Variables { get; }
    }
}
