/*
 * Parameter shape for the go-to-service ad action, holding one service id.
 */
namespace Garvifen.BusinessObjects.Ad.ActionParams
{
    public class GoToService
    {
        public long ServiceId { get; set; }
    }
}
