/*
 * Response holding only a settable NeedEndPoll flag, separate from the interface of the same name
 * in another namespace.
 */
namespace Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll
{
    public interface IBaseMessageResponse
    {
        bool NeedEndPoll { get; set; }
    }
}
