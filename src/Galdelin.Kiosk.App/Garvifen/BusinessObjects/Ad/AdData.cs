/*
 * One media piece of an ad: the ad it belongs to, where it is placed, its image, the action it
 * carries with a parameter string, and AdTime.
 */
namespace Garvifen.BusinessObjects.Ad
{
    using Garvifen.BusinessObjects.Media;

    public class AdData
    {
        public int AdDataId { get; set; }

        public int AdId { get; set; }

        public AdPlace AdPlace { get; set; }

        public TerminalMultimedia Image { get; set; }

        public AdActionType AdActionType { get; set; }

        /// <summary>
        /// Example: "serviceid=300;type=group"
        /// </summary>
        public string AdActionParams { get; set; }

        public int AdTime { get; set; }
    }
}
