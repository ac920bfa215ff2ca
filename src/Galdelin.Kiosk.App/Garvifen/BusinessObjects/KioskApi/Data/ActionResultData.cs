/*
 * Pairs an ApiStatusCode outcome with an IAccountManagerResultData payload in one result object.
 */
using Garvifen.BusinessObjects.KioskApi.External;

namespace Garvifen.BusinessObjects.KioskApi.Data;

public class ActionResultData
{
    public ApiStatusCode ActionResult { get; set; }
    public IAccountManagerResultData Result { get; set; }
}
