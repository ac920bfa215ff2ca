/*
 * Image helpers the receipt printers use on SkiaSharp bitmaps: fitting an image into the paper
 * width, and cutting a tall image into blocks a printer takes in one raster command.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Utilities
{
    public static partial class ImageHelper
    {
        /// <summary>
        /// An image wider than maxWidth is scaled down to it, keeping its proportions; a narrower
        /// one is returned as it is, so the margins the printer adds afterwards still fit.
        /// </summary>
        public static SKBitmap ResizeBitmap(this SKBitmap image, int maxWidth)
        {
            if (image.Width <= maxWidth)
            {
                return image;
            }
            var height = (int)((long)image.Height * maxWidth / image.Width);
            return image.Resize(new SKImageInfo(maxWidth, height == 0 ? 1 : height), new SKSamplingOptions(SKFilterMode.Linear));
        }

        /// <summary>
        /// Blocks of blockHeight rows from the top, the last one holding the rest: 2500 rows cut at
        /// 1152 give 1152, 1152 and 196.
        /// </summary>
        public static List<SKBitmap> SliceImage(SKBitmap image, int blockHeight)
        {
            var blocks = new List<SKBitmap>();
            for (var top = 0; top < image.Height; top += blockHeight)
            {
                using var block = new SKBitmap();
                image.ExtractSubset(block, new SKRectI(0, top, image.Width, System.Math.Min(top + blockHeight, image.Height)));
                blocks.Add(block.Copy());
            }
            return blocks;
        }
    }
}
