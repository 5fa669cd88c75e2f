/*
 * Collects a channel's images into a "templates" folder under the working path. The constructor
 * checks both given directories and creates that folder. The gather methods then ask the
 * ImageManager singleton for images in the tile, list and detail views. Each image is passed back
 * to the same singleton to record against the folder. Symbol images are fetched only when the
 * channel enables them, but GatherImageData fetches status rings for every channel.
 */
namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml.Linq;

    using log4net;

    /// <summary>
    /// Shared base for SVP processors, holding the working, source and output paths that subclasses
    /// use.
    /// </summary>
    internal abstract class AbstractSvpProcessor
    {
        /// <summary>
        /// The logger is named after the declaring type, found through reflection rather than a
        /// type literal.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Is set to the working path plus "templates"; the constructor ensures the folder exists.
        /// </summary>
        internal string OutputDir;
        protected readonly string WorkingPath;
        protected readonly string SourcePath;

        protected AbstractSvpProcessor(string workingPath, string sourcePath)
        {
            WorkingPath = workingPath;
            SourcePath = sourcePath;
            // The paths are assigned before they are checked, but a failed check throws
            // ArgumentException, so no instance exists with a missing directory.
            if (!Directory.Exists(workingPath))
            {
                throw new ArgumentException("Argument workingPath must be a valid directory");
            }

            if (!Directory.Exists(sourcePath))
            {
                throw new ArgumentException("Argument sourcePath must be a valid directory");
            }

            OutputDir = Path.Combine(workingPath, "templates");
            // Creating the folder only when it is absent lets several processors share one working
            // path.
            if (!Directory.Exists(OutputDir))
            {
                Directory.CreateDirectory(OutputDir);
            }
        }

        /// <summary>
        /// A null image is logged and skipped rather than thrown, so one missing image does not
        /// stop the others in a list.
        /// </summary>
        private void AddImageData(ImageData imageData, string outputPath)
        {
            if (imageData != null)
            {
                ImageManager.GetInstance().AddImageToImageXml(outputPath, imageData);
            }
            else
            {
                Log.Error("XmlChannelProcessor.Process AddImageToImageXml: ImageData == null");
            }
        }

        public void GatherImageData(XElement channel)
        {
            var imageManager = ImageManager.GetInstance();

            if (IsEnabled("FunctionSymbol", channel))
            {
                var imageDataList = imageManager.GetFunctionSymbol(channel, ImageManager.ViewType.Tile);
                // Tile and list views must each yield exactly two entries, the normal image and
                // its mouse-down version; any other count throws InvalidDataException.
                if (imageDataList.Count != 2)
                {
                    throw new InvalidDataException("ImageDataList doesnt contain 2 images (image + mouse-down version)");
                }

                AddImageData(imageDataList[0], OutputDir);
                AddImageData(imageDataList[1], OutputDir);

                imageDataList = imageManager.GetFunctionSymbol(channel, ImageManager.ViewType.List);
                if (imageDataList.Count != 2)
                {
                    throw new InvalidDataException("ImageDataList doesnt contain 2 images (image + mouse-down version)");
                }

                AddImageData(imageDataList[0], OutputDir);
                AddImageData(imageDataList[1], OutputDir);

                imageDataList = imageManager.GetFunctionSymbol(channel, ImageManager.ViewType.Detail);
                // Only the first entry of the detail-view list is registered.
                AddImageData(imageDataList[0], OutputDir);
            }

            // Status rings are gathered outside the enable check, and an empty list adds nothing.
            var imageDataListStatusRing = imageManager.GetStatusRings(channel, ImageManager.ViewType.Detail);
            foreach (var imageData in imageDataListStatusRing)
            {
                AddImageData(imageData, OutputDir);
            }
        }

        /// <summary>
        /// Works like GatherImageData but reads container symbols gated by a "Symbol" element,
        /// requires two images in all three views, and gathers no status rings.
        /// </summary>
        public void GatherImageDataContainer(XElement channel)
        {
            var imageManager = ImageManager.GetInstance();

            if (IsEnabled("Symbol", channel))
            {
                var imageDataList = imageManager.GetFunctionSymbolContainer(channel, ImageManager.ViewType.Tile);
                if (imageDataList.Count != 2)
                {
                    throw new InvalidDataException("ImageDataList doesnt contain 2 images (image + mouse-down version)");
                }

                AddImageData(imageDataList[0], OutputDir);
                AddImageData(imageDataList[1], OutputDir);

                imageDataList = imageManager.GetFunctionSymbolContainer(channel, ImageManager.ViewType.List);
                if (imageDataList.Count != 2)
                {
                    throw new InvalidDataException("ImageDataList doesnt contain 2 images (image + mouse-down version)");
                }

                AddImageData(imageDataList[0], OutputDir);
                AddImageData(imageDataList[1], OutputDir);

                imageDataList = imageManager.GetFunctionSymbolContainer(channel, ImageManager.ViewType.Detail);
                if (imageDataList.Count != 2)
                {
                    throw new InvalidDataException("ImageDataList doesnt contain 2 images (image + mouse-down version)");
                }
                
                AddImageData(imageDataList[0], OutputDir);
                AddImageData(imageDataList[1], OutputDir);
            }
        }

        /// <summary>
        /// Returns true only when the named child exists and its Enable attribute equals "true" in
        /// any letter case, for example "True". A missing element or attribute gives false.
        /// </summary>
        internal static bool IsEnabled(string elementName, XElement channel)
        {
            var element = channel.Element(elementName);
            if (element != null)
            {
                var enableAttribute = element.Attribute("Enable");
                if (enableAttribute != null && enableAttribute.Value.ToLower().Equals("true"))
                {
                    return true;
                }
            }
            return false;
        }
        
    }
}
