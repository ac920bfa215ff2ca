/*
 * Turns fetched adverts into the list of banner image files the kiosk needs, and checks whether a
 * file already on disk matches its expected hash, so callers download only files that are missing
 * or changed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Utilities;
using Garvifen.BusinessObjects.Ad;

namespace Galdelin.Kiosk.Processing.Mediator.Handlers;

internal static class AdContents
{
    public static List<Content> FromAds(IEnumerable<TerminalAd> ads)
    {
        return ads
            .Where(x => x?.Data != null)
            .SelectMany(x => x.Data)
            .Where(x => x?.Image != null && !string.IsNullOrEmpty(x.Image.MultimediaName))
            .Select(x => new Content
            {
                Id = (int)x.Image.MultimediaId,
                Path = $"{x.Image.MultimediaCatalog}/{x.Image.MultimediaName}",
                Hash = x.Image.MultimediaMd5
            })
            .GroupBy(x => x.Path)
            .Select(g => g.First())
            .ToList();
    }

    public static bool IsValid(Content content, string contentPath)
    {
        // TrimStart keeps the file under contentPath, because Path.Combine discards its first
        // argument when the second is rooted; an empty catalog gives "/a.png", which becomes
        // "a.png".
        var fullPath = Path.Combine(contentPath, content.Path.TrimStart('/'));
        return File.Exists(fullPath) && Cryptography.CheckFileHash(fullPath, content.Hash);
    }
}
