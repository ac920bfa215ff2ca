/*
 * Empty push request and response subclasses that give the TelriRen flow its own types.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.TelriRen;

public class TelriRenPushRequest : BasePushRequest
{

}

public class TelriRenPushResponse : BasePushResponse
{

}
