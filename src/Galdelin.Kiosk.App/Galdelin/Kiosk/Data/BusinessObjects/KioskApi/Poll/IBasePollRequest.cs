/*
 * Poll request holding one PayId and a sequence of PayIds.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll
{
    public interface IBasePollRequest
    {
        long PayId { get; set; }
        IEnumerable<long> PayIds { get; set; }
    }
}
