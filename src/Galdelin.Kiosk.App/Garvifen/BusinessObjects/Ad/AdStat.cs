/*
 * One ad event record: which ad, place and data piece, on which kiosk, with which action, and
 * when.
 */
namespace Garvifen.BusinessObjects.Ad
{
    using System;

    public class AdStat
    {
        public int AdId { get; set; }

        public AdPlace AdPlace { get; set; }

        public int AdDataId { get; set; }

        public int KioskId { get; set; }

        public AdActionType AdActionType { get; set; }

        public DateTime Date { get; set; }
    }
}
