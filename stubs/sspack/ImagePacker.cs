// Stand-in for the sspack sprite sheet packer, which no package registry serves. Only the members
// that SvgUtility calls are here; SkiaSharp loads, places and draws the images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SkiaSharp;

namespace sspack
{
    public enum FailCode
    {
        FailedToLoadImage = 1,
        FailedToPackImage = 2
    }

    public class ImagePacker
    {
        /// <summary>
        /// Packs the PNG files into one image written to outputImageFile, in rows, tallest first,
        /// with the padding between neighbours. The map is keyed by the file names as given.
        /// Returns 0, or the FailCode of a file that cannot be loaded or images that do not fit.
        /// </summary>
        public int PackImage(IEnumerable<string> imageFiles, bool requirePowerOfTwo, bool requireSquare,
            int maximumWidth, int maximumHeight, int imagePadding, bool generateMap, string outputImageFile,
            out Dictionary<string, Rectangle> imageMap)
        {
            imageMap = new Dictionary<string, Rectangle>();
            var images = new Dictionary<string, SKBitmap>();

            try
            {
                foreach (string file in imageFiles.Distinct())
                {
                    SKBitmap bitmap = SKBitmap.Decode(file);
                    if (bitmap == null)
                    {
                        return (int) FailCode.FailedToLoadImage;
                    }
                    images.Add(file, bitmap);
                }

                int x = 0, y = 0, rowHeight = 0, width = 0;
                foreach (var image in images.OrderByDescending(i => i.Value.Height))
                {
                    if (x > 0 && x + image.Value.Width > maximumWidth)
                    {
                        x = 0;
                        y += rowHeight + imagePadding;
                        rowHeight = 0;
                    }
                    imageMap.Add(image.Key, new Rectangle(x, y, image.Value.Width, image.Value.Height));
                    width = Math.Max(width, x + image.Value.Width);
                    rowHeight = Math.Max(rowHeight, image.Value.Height);
                    x += image.Value.Width + imagePadding;
                }

                int height = y + rowHeight;
                if (requirePowerOfTwo)
                {
                    width = (int) System.Numerics.BitOperations.RoundUpToPowerOf2((uint) width);
                    height = (int) System.Numerics.BitOperations.RoundUpToPowerOf2((uint) height);
                }
                if (requireSquare)
                {
                    width = height = Math.Max(width, height);
                }
                if (width > maximumWidth || height > maximumHeight)
                {
                    return (int) FailCode.FailedToPackImage;
                }

                using (var sheet = new SKBitmap(width, height))
                {
                    using (var canvas = new SKCanvas(sheet))
                    {
                        canvas.Clear(SKColors.Transparent);
                        foreach (var placed in imageMap)
                        {
                            canvas.DrawBitmap(images[placed.Key], placed.Value.X, placed.Value.Y);
                        }
                    }
                    new PngImageExporter().Save(outputImageFile, sheet);
                }

                if (!generateMap)
                {
                    imageMap.Clear();
                }
                return 0;
            }
            finally
            {
                foreach (SKBitmap bitmap in images.Values)
                {
                    bitmap.Dispose();
                }
            }
        }
    }
}
