/*
 * Builds the home overview element, a Container indexed "top", whose Channels child holds at most
 * a fixed number of entries, 25 by default. GenerateTopview fills it in priority order: world
 * tiles first (RTC, "tks" and weather when present), then top-view containers as folder tiles,
 * then top-view channels. Each stage gets only the slots the earlier ones left. Containers and
 * channels that do not fit get TopView "false" on the elements the config processor returns. Every
 * call reuses and returns the same _topview and TopviewChannels elements.
 */
namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    internal class XmlTopViewProcessor
    {
        private readonly XmlConfigProcessor _configProcessor;
        private readonly int _maxTopviewElements;

        private readonly XElement _topview;
        internal XElement TopviewChannels;

        public XmlTopViewProcessor(XmlConfigProcessor configProcessor, int maxTopviewElements = 25)
        {
            _configProcessor = configProcessor;
            _maxTopviewElements = maxTopviewElements;

            _topview = new XElement("Container",
                new XAttribute("Index", "top"),
                new XAttribute("TopView", "false"));
            _topview.Add(new XElement("Description",
                new XElement("Language", "{{langTopInfoHome}}", new XAttribute("Index", "0"))));
            TopviewChannels = new XElement("Channels");
        }

        public XElement GenerateTopview()
        {
            // RemoveAll clears the children and attributes of the reused Channels element. It is
            // attached to _topview only on the first call, when it has no parent yet, so repeated
            // calls neither duplicate it nor keep old entries.
            TopviewChannels.RemoveAll();
            if (TopviewChannels.Parent == null)
            {
                _topview.Add(TopviewChannels);
            }

            var worldElements = CreateWorldElements();
            var addedElements = AddTopviewElements(worldElements);
            // With the default of 25 and three world elements, 22 slots remain for folders. With
            // 30 top-view containers only 22 are added and freeSlots drops to 0, so every top-view
            // channel is then marked as not shown.
            var freeSlots = _maxTopviewElements - addedElements;

            var folderElements = CreateFolderElements(freeSlots);
            addedElements = AddTopviewElements(folderElements);
            freeSlots = freeSlots - addedElements;

            var topViewChannels = CreateTopviewChannels(freeSlots);
            // Channels go to the front with AddFirst, so the final order is channels, world
            // elements, folders, even though the channels are chosen last.
            AddTopviewElements(topViewChannels, true);

            return _topview;
        }

        internal int AddTopviewElements(List<XElement> topviewElements, bool addFirst = false)
        {
            // Caps the count by the room left in TopviewChannels and by the list size, so GetRange
            // never reads past the list or exceeds the limit.
            var amount = Math.Min(_maxTopviewElements - TopviewChannels.Elements().Count(), topviewElements.Count);
            if (addFirst)
            {
                TopviewChannels.AddFirst(topviewElements.GetRange(0, amount));
            }
            else
            {
                TopviewChannels.Add(topviewElements.GetRange(0, amount));
            }
            return amount;
        }

        internal List<XElement> CreateWorldElements()
        {
            // The order of the adds sets priority when slots are scarce: RTC first, then "tks",
            // then weather.
            var worldElements = new List<XElement>();

            if (_configProcessor.HasRtc())
            {
                var rtc = _configProcessor.GetRtcConfiguration();
                rtc.SetAttributeValue("Index", "rtr");
                rtc.SetAttributeValue("ContainerIndex", "top");

                var temperature = _configProcessor.GetTemperatureConfiguration();
                rtc.Add(temperature);

                worldElements.Add(rtc);
            }

            if (_configProcessor.GlobalConfigProcessor.HasTks())
            {
                worldElements.Add(CreateNewTopViewElement("tks", "{{{langBrandingDCS}}}", "{{{langWorldTile}}}", "10",
                    "gc4_app_doorcom.png"));
            }

            if (_configProcessor.GlobalConfigProcessor.HasWeatherStation())
            {
                worldElements.Add(CreateNewTopViewElement("weather", "{{{langWeatherWeatherForecast}}}",
                    "{{{langWorldTile}}}", "126", "gc4_app_weather.png"));
            }

            return worldElements;
        }

        internal List<XElement> CreateFolderElements(int freeSlots)
        {
            var containers = _configProcessor.GetTopviewContainerIDs();
            var topviewContainers = new List<XElement>();

            for (int i = 0; i < containers.Count; i++)
            {
                // Containers beyond freeSlots are not only left out: their configured container
                // gets TopView "false".
                if (i < freeSlots)
                {
                    var container = _configProcessor.GetContainer(containers[i]);
                    // Description and the Symbol attributes already have a parent in the
                    // configuration, so LINQ to XML adds copies and the configured nodes stay in
                    // place. A missing Enable or Id attribute is null and is skipped.
                    var topContainer = new XElement("Channel",
                        new XAttribute("TypeURN", "de.selsatia.schema.channels.Container"),
                        new XAttribute("Index", containers[i]), container.Element("Description"));
                    var functionSymbol = container.Element("Symbol");
                    if (functionSymbol != null)
                    {
                        topContainer.Add(new XElement("FunctionSymbol", functionSymbol.Attribute("Enable"),
                            functionSymbol.Attribute("Id")));
                    }
                    topviewContainers.Add(topContainer);
                }
                else
                {
                    _configProcessor.GetContainer(containers[i]).SetAttributeValue("TopView", "false");
                }
            }

            return topviewContainers;
        }

        internal List<XElement> CreateTopviewChannels(int freeSlots)
        {
            var topviewElements = new List<XElement>();

            var topviewChannels = _configProcessor.GetTopViewChannelsWithContainerIndex().ToList();

            for (int i = 0; i < topviewChannels.Count; i++)
            {
                if (i < freeSlots)
                {
                    // Deep copy, so rewriting Index and TopView below leaves the configured
                    // channel unchanged.
                    var updatechannel = new XElement(topviewChannels[i]);
                    var channelIndex = updatechannel.Attribute("Index").Value;
                    var containerIndex = updatechannel.Attribute("ContainerIndex").Value;

                    // Container "3" with channel "4" becomes "3-4", the same form
                    // ChannelChangeItem.GetTopViewIndex produces.
                    updatechannel.SetAttributeValue("Index", string.Format("{0}-{1}", containerIndex, channelIndex));
                    updatechannel.SetAttributeValue("TopView", "false");
                    topviewElements.Add(updatechannel);
                }
                else
                {
                    // Unlike the copies above, the overflow case writes to the element returned by
                    // GetTopViewChannelsWithContainerIndex.
                    topviewChannels[i].SetAttributeValue("TopView", "false");
                }
            }

            return topviewElements;
        }

        /// <summary>
        /// Builds a world tile under container "top" with one Description language at index 0 and
        /// an enabled FunctionSymbol with the given id. Unlike folder tiles, its TopView is "true".
        /// </summary>
        internal XElement CreateNewTopViewElement(string index, string descriptionText, string folderText,
            string functionSymbolId, string folderImage)
        {
            XElement newElement = new XElement("Channel");
            newElement.Add(new XAttribute("TypeURN", "de.selsatia.schema.channels.World"));
            newElement.Add(new XAttribute("Index", index));
            newElement.Add(new XAttribute("ContainerIndex", "top"));
            newElement.Add(new XAttribute("TopView", "true"));
            newElement.Add(new XElement("FolderImage", folderImage));


            XElement description = new XElement("Description");
            XElement descriptionLanguage = new XElement("Language", new XAttribute("Index", "0"));
            descriptionLanguage.SetValue(descriptionText);
            description.Add(descriptionLanguage);
            newElement.Add(description);

            XElement functionFolderText = new XElement("FunctionFolderText");
            functionFolderText.SetValue(folderText);
            newElement.Add(functionFolderText);

            XElement functionSymbol = new XElement("FunctionSymbol");
            functionSymbol.Add(new XAttribute("Enable", "true"));
            functionSymbol.Add(new XAttribute("Id", functionSymbolId));
            newElement.Add(functionSymbol);

            return newElement;
        }
    }
}
