/*
 * Turns the packer's map of image file to placed rectangle into CSS text and writes it. Each map
 * entry becomes one line. The two rule lists given to the constructor follow, in that order. The
 * instance only holds the sheet's file name and those lists, so Save can run more than once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using sspack;

namespace SvgUtility
{
    /// <summary>
    /// Writes the sprite sheet's CSS: one ".sprite_&lt;file name without extension&gt;" rule per
    /// packed image, then the nine-slice and repeating rules handed in.
    /// </summary>
    public class CssMapExporter : IMapExporter
    {
        private readonly string _imageFile;
        private readonly IEnumerable<string> _nineSlicedPngCss;
        private readonly IEnumerable<string> _repeatingBackgroundImagesCss;

        public CssMapExporter(string imageFile, IEnumerable<string> nineSlicedPngCss, IEnumerable<string> repeatingBackgroundImagesCss)
        {
            _imageFile = imageFile;
            _nineSlicedPngCss = nineSlicedPngCss;
            _repeatingBackgroundImagesCss = repeatingBackgroundImagesCss;
        }

        public void Save(string filename, Dictionary<string, Rectangle> map)
        {
            // GetFullPath gives a bare file name such as sprites.css the current folder as its
            // directory. Without it, GetDirectoryName returns an empty string, which
            // CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));

            // Offsets are written negated so the sheet shifts left and up: an image at X 64, Y 32
            // gives the position -64px -32px. Keys from different folders with the same file stem
            // give the same selector.
            var rules = map.Select(image => string.Format(
                ".sprite_{0} {{background: url('../img/{1}') -{2}px -{3}px; width: {4}px; height: {5}px;}}",
                Path.GetFileNameWithoutExtension(image.Key), _imageFile, image.Value.X, image.Value.Y,
                image.Value.Width, image.Value.Height));

            // Lines follow the map's enumeration order, and WriteAllLines replaces any existing
            // file.
            File.WriteAllLines(filename, rules.Concat(_nineSlicedPngCss).Concat(_repeatingBackgroundImagesCss));
        }
    }
}
