/*
 * Push contracts for a general bank flow; the request adds a Bank string to the inherited pay ids,
 * and the response adds nothing.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Bank;

public class BankPushRequest : BasePushRequest
{
    public string Bank { get; set; }
}

public class BankPushResponse : BasePushResponse
{

}
