// Stand-in for the sspack sprite sheet packer's exporters: the PNG exporter that writes the packed
// sheet, and the map exporter interface that SvgUtility's CssMapExporter implements.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SkiaSharp;

namespace sspack
{
    public interface IMapExporter
    {
        void Save(string filename, Dictionary<string, Rectangle> map);
    }

    public class PngImageExporter
    {
        public void Save(string filename, SKBitmap image)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
            using (FileStream stream = File.Create(filename))
            {
                data.SaveTo(stream);
            }
        }
    }
}
