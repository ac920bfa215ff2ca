/*
 * Carries the outcome of a client-confirmation poll. It implements IBasePollResponce directly
 * instead of inheriting BasePollResponce, so it declares every member itself and adds a message
 * text with an error flag and a return-to-default-page flag.
 */
using System.Collections.Generic;

using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.Base;

using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation
{
    public class ClientConfirmationMessage : IBasePollResponce
    {
        public string Message { get; set; }
        public bool IsErrorMessage { get; set; }
        public bool NeedEndPoll { get; set; }
        public bool ReturnToDefaultPage { get; set; }
        public bool ClientConfirmed { get; set; }
        public long ClientCnsId { get; set; }
        public bool NeedSelectOtherMethod { get; set; }
        public List<Variable> Variables { get; set; }
    }
}
