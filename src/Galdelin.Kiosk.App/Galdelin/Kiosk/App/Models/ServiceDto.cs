/*
 * Plain data for one service on screen: id, name, image address and a button flag.
 */

namespace Galdelin.Kiosk.App.Models
{
    public class ServiceDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? ImageUrl { get; set; }
        public bool IsButton { get; set; }
    }
}
