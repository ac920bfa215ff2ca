/*
 * Poll request that adds nothing to the inherited payment id fields.
 */
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.Base;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation
{
    public class ClientConfirmationRequest : BasePollRequest
    {
    }
}
