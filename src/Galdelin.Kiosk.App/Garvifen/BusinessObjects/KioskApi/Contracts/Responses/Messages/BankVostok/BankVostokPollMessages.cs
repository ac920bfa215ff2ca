/*
 * Empty push request and response subclasses that give the BankVostok flow its own types.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.BankVostok;

public class BankVostokPushRequest : BasePushRequest
{

}

public class BankVostokPushResponse : BasePushResponse
{

}
