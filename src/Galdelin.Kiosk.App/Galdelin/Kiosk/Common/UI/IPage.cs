/*
 * Describes a screen page by its timeout, its area name and a settable flag for pushing it to
 * history.
 */
namespace Galdelin.Kiosk.Common.UI
{
    public interface IPage
    {
        int Timeout { get; }
        string PageArea { get; }
        bool PushPageToHistory { get; set; }
    }
}
