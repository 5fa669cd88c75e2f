/*
 * Builds ImageData records for channel symbols, container symbols and status rings from project
 * XML elements. It also appends records to one images.xml document per output folder. The view
 * type picks one edge length, used for both width and height. GetInstance hands out one shared
 * instance holding those documents, so records added by different processors to the same folder
 * collect in one file during a run. Each add rewrites the whole file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// Names the symbol images of channels and containers and records them in images.xml of the
    /// output folder, with the keys SvgUtility reads (sourceFilename, targetFilename, width, height).
    /// </summary>
    internal class ImageManager
    {
        public enum ViewType
        {
            Tile,
            List,
            Detail
        }

        /// <summary>
        /// GetSymbolImages and GetStatusRings read this with the indexer, so every ViewType member
        /// needs an entry here or those calls throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<ViewType, int> SymbolSizes = new Dictionary<ViewType, int>
        {
            { ViewType.Tile, 64 },
            { ViewType.List, 32 },
            { ViewType.Detail, 128 }
        };

        private static ImageManager _instance;

        // One images.xml per output folder, started fresh in each run.
        private readonly Dictionary<string, XDocument> _imageXmls = new Dictionary<string, XDocument>();

        /// <summary>
        /// The first call creates the instance and later calls return it, so the document cache
        /// lives as long as the process.
        /// </summary>
        public static ImageManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ImageManager();
            }
            return _instance;
        }

        /// <summary>
        /// The symbol and its mouse-down version, named "&lt;ContainerIndex&gt;-&lt;Index&gt;-&lt;view&gt;-functionsymbol".
        /// </summary>
        public List<ImageData> GetFunctionSymbol(XElement channel, ViewType viewType)
        {
            // Element and Attribute return null when missing, so a channel without a
            // FunctionSymbol or one of these attributes throws NullReferenceException. Example:
            // ContainerIndex 5, Index 13 and Tile give 5-13-tile-functionsymbol.png from
            // gc4_grid_<Id>.svg.
            return GetSymbolImages(channel.Element("FunctionSymbol").Attribute("Id").Value,
                channel.Attribute("ContainerIndex").Value + "-" + channel.Attribute("Index").Value, viewType);
        }

        /// <summary>
        /// A container's symbol is shown on the home view, so it is named as its tile there.
        /// </summary>
        public List<ImageData> GetFunctionSymbolContainer(XElement container, ViewType viewType)
        {
            return GetSymbolImages(container.Element("Symbol").Attribute("Id").Value,
                "top-" + container.Attribute("Index").Value, viewType);
        }

        public List<ImageData> GetStatusRings(XElement channel, ViewType viewType)
        {
            // Each StatusRing child gives one image, and a channel with none gives an empty list.
            // Example: channel 5-13 in Detail with ring Id 2 gives gc4_grid_2.svg to
            // 5-13-detail-statusring_2.png at 128 by 128.
            string name = channel.Attribute("ContainerIndex").Value + "-" + channel.Attribute("Index").Value + "-" + ViewName(viewType);
            int size = SymbolSizes[viewType];

            return channel.Elements("StatusRing")
                .Select(ring => new ImageData("gc4_grid_" + ring.Attribute("Id").Value + ".svg",
                    name + "-statusring_" + ring.Attribute("Id").Value + ".png", size, size))
                .ToList();
        }

        public void AddImageToImageXml(string outputPath, ImageData imageData)
        {
            string file = Path.Combine(outputPath, "images.xml");
            XDocument imageXml;
            if (!_imageXmls.TryGetValue(file, out imageXml))
            {
                imageXml = new XDocument(new XElement("images"));
                _imageXmls.Add(file, imageXml);
            }

            imageXml.Root.Add(new XElement("image",
                new XAttribute("sourceFilename", imageData.SourceFilename),
                new XAttribute("targetFilename", imageData.TargetFilename),
                new XAttribute("width", imageData.Width),
                new XAttribute("height", imageData.Height)));
            // Saving on every add keeps the file on disk equal to the cached document. Program
            // reads templates/images.xml back after all processors have run.
            imageXml.Save(file);
        }

        private static List<ImageData> GetSymbolImages(string symbolId, string name, ViewType viewType)
        {
            // Example: name top-5 with Detail gives top-5-detail-functionsymbol.png, and the
            // second record adds _down to both the SVG and the PNG name.
            string target = name + "-" + ViewName(viewType) + "-functionsymbol";
            int size = SymbolSizes[viewType];

            return new List<ImageData>
            {
                new ImageData("gc4_grid_" + symbolId + ".svg", target + ".png", size, size),
                new ImageData("gc4_grid_" + symbolId + "_down.svg", target + "_down.png", size, size)
            };
        }

        private static string ViewName(ViewType viewType)
        {
            // Tile becomes tile, the same word XmlChannelProcessor uses for its view stylesheet
            // folders.
            return viewType.ToString().ToLower();
        }
    }
}
