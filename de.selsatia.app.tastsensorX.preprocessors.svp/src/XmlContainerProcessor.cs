using System.Xml.Linq;
using selsatia.app.project2html.lib.util;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Class processes Containers and their global configuration.
    /// </summary>
    internal class XmlContainerProcessor : AbstractSvpProcessor
    {
        /// <summary>
        /// The configuration processor object containing the configuration.
        /// </summary>
        private readonly XmlConfigProcessor _configProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlContainerProcessor" /> class.
        /// </summary>
        /// <param name="configProcessor">Parsed configuration containing Container.</param>
        /// <param name="workingPath">Working path containing XSLT files.</param>
        /// <param name="sourcePath">Path to the source of the callers project</param>
        public XmlContainerProcessor(XmlConfigProcessor configProcessor, string workingPath, string sourcePath)
            : base(workingPath, sourcePath)
        {
            // The field is assigned before the null check, so a failed check still throws before
            // any method can use it.
            _configProcessor = configProcessor;

            if (configProcessor == null)
            {
                throw new ArgumentException("Argument configProcessor must not be null");
            }

            // Every output file is written below "templates" in this directory, so it must exist
            // before any container is processed.
            if (!Directory.Exists(workingPath))
            {
                throw new ArgumentException("Argument workingPath must be a valid directory");
            }
        }

        /// <summary>
        /// Processes all Containers in the global configuration.
        /// </summary>
        public void ProcessContainers()
        {
            // Containers are processed one after another, and each one writes its own set of files
            // named by its id.
            IList<string> containerIds = _configProcessor.GetAllContainerIDs();

            foreach (string containerId in containerIds)
            {
                ProcessContainer(containerId);
            }
        }

        /// <summary>
        /// Processes one specific Container from the global configuration.
        /// </summary>
        /// <param name="containerId">uniqueId of the Container based on its position.</param>
        internal void ProcessContainer(string containerId)
        {
            // Get all Channels of this Container into an XML document
            XElement channelNodesInContainer = _configProcessor.GetAllChannelNodesInContainer(containerId);

            // Process the Channels for tile and detail view
            XmlChannelProcessor channelProcessor = new XmlChannelProcessor(channelNodesInContainer, containerId, WorkingPath, SourcePath)
            {
                OutputDir = Path.Combine(WorkingPath, "templates")
            };
            // ProcessChannels must run before the tile, detail and list file lists are read,
            // because those lists come from this processor.
            channelProcessor.ProcessChannels();

            // Get tile file list
            List<string> channelFiles = channelProcessor.GetTileFileList();

            // Create object with all needed container information
            XElement containerTileViewDataNode = CreateTileContainerXml(containerId, channelFiles);

            // Add amount of ContainerFolders and Applications to object.
            int amountOfContainerFolders = channelNodesInContainer.Elements("Channel").Count(c => c.Attribute("TypeURN").Value.EndsWith("Container"));
            // Channels count as folders when their TypeURN ends with "Container" and as
            // applications when it ends with "World". A channel without a TypeURN attribute throws
            // here.
            int amountOfApplications = channelNodesInContainer.Elements("Channel").Count(c => c.Attribute("TypeURN").Value.EndsWith("World"));

            containerTileViewDataNode.Add(new XAttribute("FunctionFolders", amountOfContainerFolders));
            containerTileViewDataNode.Add(new XAttribute("Applications", amountOfApplications));

            // Infuse the Container object into the XSLT for container tile view generation
            string outputFile = "tile_view_" + containerId + ".xhtml";

            // The stylesheets are read from SourcePath, but the output goes to the templates
            // folder under the working path.
            XslTransform.TransformXElement(
                Path.Combine(SourcePath, "xsl", "tile_view.xsl"),
                containerTileViewDataNode,
                Path.Combine(WorkingPath, "templates", outputFile));

            // Get Detail file list
            channelFiles = channelProcessor.GetDetailFileList();

            // Create object with all needed container information
            XElement containerDetailViewDataNode = CreateDetailContainerXml(containerId, channelFiles);

            // Infuse Detail file object into the XSLT for container detail view generation
            outputFile = "detail_view_" + containerId + ".xhtml";

            // Detail views keep the same order as the tile list, so the id here matches the
            // position in the channel file list.
            XslTransform.TransformXElement(
                Path.Combine(SourcePath, "xsl", "detail_view.xsl"),
                containerDetailViewDataNode,
                Path.Combine(WorkingPath, "templates", outputFile));

            // Get List file list
            channelFiles = channelProcessor.GetListElementFileList();

            // Create object with all needed container information
            XElement containerListViewDataNode = CreateListContainerXml(containerId, channelFiles);

            // Infuse List file object into the XSLT for container list view generation
            outputFile = "list_view_" + containerId + ".xhtml";

            // The list page gets the container index and the list element files, in list order.
            XslTransform.TransformXElement(
                Path.Combine(SourcePath, "xsl", "list_view.xsl"),
                containerListViewDataNode,
                Path.Combine(WorkingPath, "templates", outputFile));

            // Creates and outputs the Container detail view for the Container itself
            XElement containerXml = CreateContainerXElement(containerId);

            // A container's own detail and tile pages are rendered only when its TopView attribute
            // is the text "true". A container without this attribute throws here.
            if (containerXml.Attribute("TopView").Value.Equals("true"))
            {
                outputFile = "container_detail_" + containerId + ".xhtml";

                XslTransform.TransformXElement(
                    Path.Combine(SourcePath, "xsl", "container_detail.xsl"),
                    containerXml,
                    Path.Combine(WorkingPath, "templates", outputFile));

                // Creates and outputs the Container tile view for the Container itself
                XElement containerTileView = CreateTileContainerXElement(containerXml);
                // Image data is gathered on the tile element before it is transformed, so the tile
                // stylesheet can see it.
                GatherImageData(containerTileView);

                outputFile = "container_tile_" + containerId + ".xhtml";

                XslTransform.TransformXElement(
                    Path.Combine(SourcePath, "xsl", "tile", "container.xsl"),
                    containerTileView,
                    Path.Combine(WorkingPath, "templates", outputFile));
            }
        }

        /// <summary>
        /// Creates a new XElement used to create the TopView from the given container template.
        /// </summary>
        /// <param name="containerTemplate">container template used to extract the required information.</param>
        /// <returns>tile container object</returns>
        internal XElement CreateTileContainerXElement(XElement containerTemplate)
        {
            XElement tileViewContainer = new XElement("Channel");
            tileViewContainer.Add(new XAttribute("TypeURN", "de.selsatia.schema.channels.Container"));
            // The container keeps its own Index, while ContainerIndex "top" places the tile on the
            // home view.
            tileViewContainer.Add(new XAttribute("Index", containerTemplate.Attribute("Index").Value));
            tileViewContainer.Add(new XAttribute("ContainerIndex", "top"));

            // Only the first Description found at any depth is used. If there is none, ElementAt
            // throws.
            XElement description = containerTemplate.Descendants("Description").ElementAt(0);
            tileViewContainer.Add(description);

            XElement channelCount = new XElement("ChannelCount");
            // This counts every Channel descendant of the container template, including nested
            // ones, not only direct children.
            channelCount.SetValue(containerTemplate.Descendants("Channel").Count());
            tileViewContainer.Add(channelCount);

            XElement roomContainer = new XElement("RoomContainer");
            // The link target is built from the container index, for example Index "3" gives
            // "#tile-view-3".
            string roomContainerText = "#tile-view-" + containerTemplate.Attribute("Index").Value;
            roomContainer.SetValue(roomContainerText);
            tileViewContainer.Add(roomContainer);

            XElement functionFolderText = new XElement("FunctionFolderText");
            functionFolderText.SetValue("{{lang-functionfolder-tile}}");
            tileViewContainer.Add(functionFolderText);

            // The first Symbol at any depth supplies the Id. Its Enable flag is always written as
            // "true", whatever the source says.
            if (containerTemplate.Descendants("Symbol").Any())
            {
                XElement functionSymbol = new XElement("FunctionSymbol");
                functionSymbol.Add(new XAttribute("Enable", "true"));
                string symbolId = containerTemplate.Descendants("Symbol").ElementAt(0).Attribute("Id").Value;
                functionSymbol.Add(new XAttribute("Id", symbolId));
                tileViewContainer.Add(functionSymbol);
            }

            return tileViewContainer;
        }

        /// <summary>
        /// Creates a Container Node for detail views for Containers by extending the global Container node.
        /// </summary>
        /// <param name="containerId">unique identifier of the container</param>
        /// <returns>code representing the Container detail view</returns>
        internal XElement CreateContainerXElement(string containerId)
        {
            XElement container = _configProcessor.GetContainer(containerId);

            // The element from the configuration is changed and returned as it is, so the "top"
            // containerId attribute stays on it for later readers.
            container.SetAttributeValue("containerId", "top");

            return container;
        }

        /// <summary>
        /// Creates an Xml that contains all required information for a Detail Container.
        /// </summary>
        /// <param name="containerId">id of the container to create the Xml for.</param>
        /// <param name="channelFiles">list of all channel files that belong to the container.</param>
        /// <returns>Xml representing the Detail Container.</returns>
        internal XElement CreateDetailContainerXml(string containerId, List<string> channelFiles)
        {
            XElement containerTemplate = _configProcessor.GetContainerIndexOnly(containerId);
            containerTemplate.Add(_configProcessor.GetContainerDescription(containerId));

            // Ids run from 0 up to Count-1, in list order.
            for (int i = 0; i < channelFiles.Count; i++)
            {
                XElement detailViewInformation = new XElement("DetailView");
                detailViewInformation.Add(new XAttribute("id", i));
                detailViewInformation.Add(new XAttribute("Filename", channelFiles[i]));
                containerTemplate.Add(detailViewInformation);
            }

            return containerTemplate;
        }

        private XElement CreateListContainerXml(string containerId, List<string> channelFiles)
        {
            XElement containerTemplate = _configProcessor.GetContainerIndexOnly(containerId);

            for (int i = 0; i < channelFiles.Count; i++)
            {
                containerTemplate.Add(new XElement("ListElement", new XAttribute("id", i), new XAttribute("Filename", channelFiles[i])));
            }

            return containerTemplate;
        }

        /// <summary>
        /// Creates an Xml that contains all required information for a Tile Container.
        /// </summary>
        /// <param name="containerId">id of the container to create the Xml for.</param>
        /// <param name="channelFiles">list of all channel files that belong to the container.</param>
        /// <returns>Xml representing the Tile Container.</returns>
        internal XElement CreateTileContainerXml(string containerId, List<string> channelFiles)
        {
            XElement containerTemplate = _configProcessor.GetContainerIndexOnly(containerId);
            containerTemplate.Add(_configProcessor.GetContainerDescription(containerId));

            for (int i = 0; i < channelFiles.Count; i++)
            {
                //Calculate slide and position attributes
                var slide = i / 6; //integer - calculates correct slide (6 per slide)
                var position = i % 6; //modulo - calculates tile position (0-5)
                var tileViewInformation = new XElement("Tile");
                tileViewInformation.Add(new XAttribute("id", i));
                tileViewInformation.Add(new XAttribute("Filename", channelFiles[i]));
                tileViewInformation.Add(new XAttribute("slide", slide));
                tileViewInformation.Add(new XAttribute("position", position));
                containerTemplate.Add(tileViewInformation);
            }

            containerTemplate.Add(new XAttribute("ElementCount", channelFiles.Count));
            // Rounded up, so 13 files give 3 pages (slides 0 to 2). Exactly 6 files give 1 page.
            containerTemplate.Add(new XAttribute("PageCount", (channelFiles.Count + 5) / 6));

            return containerTemplate;
        }
    }
}
