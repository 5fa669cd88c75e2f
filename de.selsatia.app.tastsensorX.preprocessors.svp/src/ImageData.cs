namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// One image a page needs: the SVG source, the PNG it becomes and its size.
    /// </summary>
    internal class ImageData
    {
        public ImageData(string sourceFilename, string targetFilename, int width, int height)
        {
            SourceFilename = sourceFilename;
            TargetFilename = targetFilename;
            Width = width;
            Height = height;
        }

        public string SourceFilename { get; private set; }

        public string TargetFilename { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
