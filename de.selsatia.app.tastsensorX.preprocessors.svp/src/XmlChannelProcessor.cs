/*
 * Transforms every Channel child of the given element with the tile, detail and list stylesheets
 * and collects the written file names per view. It then gathers image data for each channel and
 * finally for the container element itself. A channel whose type has no stylesheet for a view is
 * left out of that view only, so the three lists can differ in length. The lists fill only during
 * ProcessChannels, so the getters are only meaningful after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// Writes one page per channel and view with xsl/&lt;view&gt;/&lt;type&gt;.xsl, type being the last
    /// part of the channel's TypeURN in lower case, and gathers the channels' images.
    /// </summary>
    internal class XmlChannelProcessor : AbstractSvpProcessor
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly XElement _channels;
        private readonly string _containerId;
        /// <summary>
        /// The getters return these lists themselves rather than copies, and their order follows
        /// the channels' document order.
        /// </summary>
        private readonly List<string> _tileFiles = new List<string>();
        private readonly List<string> _detailFiles = new List<string>();
        private readonly List<string> _listElementFiles = new List<string>();

        public XmlChannelProcessor(XElement channels, string containerId, string workingPath, string sourcePath)
            : base(workingPath, sourcePath)
        {
            _channels = channels;
            _containerId = containerId;
        }

        public void ProcessChannels()
        {
            foreach (XElement channel in _channels.Elements("Channel"))
            {
                ProcessChannel(channel, "tile", _tileFiles);
                ProcessChannel(channel, "detail", _detailFiles);
                ProcessChannel(channel, "list", _listElementFiles);
                // Runs for every channel, whether or not a page was written for it.
                GatherImageData(channel);
            }

            // The container's own symbol comes with the channels.
            GatherImageDataContainer(_channels);
        }

        public List<string> GetTileFileList()
        {
            return _tileFiles;
        }

        public List<string> GetDetailFileList()
        {
            return _detailFiles;
        }

        public List<string> GetListElementFileList()
        {
            return _listElementFiles;
        }

        private void ProcessChannel(XElement channel, string view, List<string> files)
        {
            // Example: de.selsatia.schema.channels.Switch gives switch and
            // SourcePath/xsl/tile/switch.xsl. A TypeURN without dots is used whole.
            string type = channel.Attribute("TypeURN").Value.Split('.').Last().ToLower();
            string xslFile = Path.Combine(SourcePath, "xsl", view, type + ".xsl");
            if (!File.Exists(xslFile))
            {
                Log.Warn("No " + view + " stylesheet for channel type " + type + ", left out of the " + view + " view");
                return;
            }

            // Example: detail, container 5 and channel 13 give detail_5_13.xhtml. The list keeps
            // only this bare name, while the file goes under OutputDir.
            string outputFile = view + "_" + _containerId + "_" + channel.Attribute("Index").Value + ".xhtml";
            XslTransform.TransformXElement(xslFile, channel, Path.Combine(OutputDir, outputFile));
            files.Add(outputFile);
        }
    }
}
