/*
 * An ad campaign for terminals with validity dates, a show count, an active flag, tags and
 * per-place data, plus a command that lists ad ids to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvifen.BusinessObjects.Ad
{
    public class TerminalAd
    {
        public int AdId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public long NumberOfShowing { get; set; }

        public bool IsActive { get; set; }

        public List<string> TagsList
        {
            // Splits Tags on ';' on every read, trims each part and drops blank ones. For example
            // " a; ;b;" gives ["a","b"], and null Tags gives an empty list. Changes made to the
            // returned list are not kept.
            get => Tags?
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => x.Length > 0)
            .ToList() ?? new List<string>();
        }
        public string Tags { get; set; }


        public bool NeedDeactivateCurrentTerminalAds { get; set; }

        public List<AdData> Data { get; set; } = new List<AdData>();
        public List<int> Services { get; set; } = new List<int>();
    }

    public class UpdateTerminalAdCommand
    {
        public List<int> TerminalAdsIds { get; set; }
        /// <summary>
        /// True unless set otherwise.
        /// </summary>
        public bool NeedDeactivateCurrentTerminalAds { get; set; } = true;
    }
}
