/*
 * Abstract base giving message responses an overridable end-of-poll flag.
 */
namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.Base
{
    public abstract class BaseMessageResponse : IBaseMessageResponse
    {
        public virtual bool NeedEndPoll { get; set; }
    }
}
