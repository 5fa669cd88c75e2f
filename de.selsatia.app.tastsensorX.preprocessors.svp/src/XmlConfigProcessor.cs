using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// Reads the project XML: Container elements with their Channels, the room temperature control
    /// as a Channel under the root whose TypeURN ends in "World", and the TemperatureConfiguration.
    /// Every answer is read from ConfigDoc when asked, so a home container added to it later, or a
    /// new order, is seen.
    /// </summary>
    internal class XmlConfigProcessor
    {
        internal XDocument ConfigDoc;

        public XmlConfigProcessor(string projectFile, XmlGlobalConfigProcessor globalConfigProcessor)
        {
            GlobalConfigProcessor = globalConfigProcessor;
            ConfigDoc = XDocument.Load(projectFile);

            // Every channel carries the index of the container it belongs to.
            foreach (XElement container in ProjectContainers())
            {
                foreach (XElement channel in container.Elements("Channels").Elements("Channel"))
                {
                    channel.SetAttributeValue("ContainerIndex", container.Attribute("Index").Value);
                }
            }
        }

        public XmlGlobalConfigProcessor GlobalConfigProcessor { get; private set; }

        public bool HasRtc()
        {
            return GetRtcConfiguration() != null;
        }

        /// <summary>
        /// The element in the document itself: the home view changes it in place.
        /// </summary>
        public XElement GetRtcConfiguration()
        {
            return ConfigDoc.Root.Elements("Channel").FirstOrDefault(c => ((string) c.Attribute("TypeURN") ?? "").EndsWith("World"));
        }

        /// <summary>
        /// A fresh copy each call, because the callers add their own elements to it.
        /// </summary>
        public XElement GetTemperatureConfiguration()
        {
            XElement temperatureConfiguration = ConfigDoc.Root.Element("TemperatureConfiguration");
            return temperatureConfiguration == null ? null : new XElement(temperatureConfiguration);
        }

        public IList<string> GetAllContainerIDs()
        {
            return ConfigDoc.Root.Elements("Container").Select(c => c.Attribute("Index").Value).ToList();
        }

        /// <summary>
        /// Copies of the container's channels with ContainerIndex set to containerId; the element
        /// also carries the container's Index and Symbol for the container's own symbol image.
        /// </summary>
        public XElement GetAllChannelNodesInContainer(string containerId)
        {
            XElement container = GetContainer(containerId);
            var channels = new XElement("Channels", new XAttribute("Index", containerId), container.Element("Symbol"));

            foreach (XElement channel in container.Elements("Channels").Elements("Channel"))
            {
                var copy = new XElement(channel);
                copy.SetAttributeValue("ContainerIndex", containerId);
                channels.Add(copy);
            }

            return channels;
        }

        /// <summary>
        /// The element in the document itself: callers change its TopView flag in place.
        /// </summary>
        public XElement GetContainer(string containerId)
        {
            return ConfigDoc.Root.Elements("Container").FirstOrDefault(c => c.Attribute("Index").Value == containerId);
        }

        public XElement GetContainerIndexOnly(string containerId)
        {
            return new XElement("Container", new XAttribute("Index", containerId));
        }

        public XElement GetContainerDescription(string containerId)
        {
            return GetContainer(containerId).Element("Description");
        }

        /// <summary>
        /// Copies of the project's channels whose PrimaryFunction is enabled.
        /// </summary>
        public IEnumerable<XElement> GetPrimaryFunctionChannels()
        {
            return ProjectChannels()
                .Where(c => AbstractSvpProcessor.IsEnabled("PrimaryFunction", c))
                .Select(c => new XElement(c))
                .ToList();
        }

        public List<string> GetTopviewContainerIDs()
        {
            return ProjectContainers().Where(c => (string) c.Attribute("TopView") == "true").Select(c => c.Attribute("Index").Value).ToList();
        }

        /// <summary>
        /// The marked channels in the document itself: the home view clears TopView on those that
        /// do not fit.
        /// </summary>
        public IEnumerable<XElement> GetTopViewChannelsWithContainerIndex()
        {
            return ProjectChannels().Where(c => (string) c.Attribute("TopView") == "true").ToList();
        }

        // The project's own containers, without the home container "top".
        private IEnumerable<XElement> ProjectContainers()
        {
            return ConfigDoc.Root.Elements("Container").Where(c => c.Attribute("Index").Value != "top");
        }

        private IEnumerable<XElement> ProjectChannels()
        {
            return ProjectContainers().Elements("Channels").Elements("Channel");
        }
    }
}
