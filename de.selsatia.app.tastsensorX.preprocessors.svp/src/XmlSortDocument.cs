using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    /// <summary>
    /// Reorders the home container's channels, and the channels inside topView containers, to
    /// follow the user's saved order; anything not named keeps its order and is appended after the
    /// named ones.
    /// </summary>
    public class XmlSortDocument
    {
        // Class Fields
        private XElement _rootElement = new XElement("Channels");
        /// <summary>
        /// Counts topView entries that could not be matched; the sort still completes unless
        /// exceptionIfError is set.
        /// </summary>
        private int _errors;
        // Containers and Channels before Sorting
        private XElement _containers;
        private List<XElement> _listOfUnSortedContainer;

        // Konstruktor
        public XmlSortDocument(XElement container)
        {
            _containers = container;
            _errors = 0;
        }

        public int numberOfErrors()
        {
            return _errors;
        }

        /// <summary>
        /// With exceptionIfError false this does nothing, so callers must return or count the error
        /// themselves.
        /// </summary>
        public void HandleException(string msg, bool exceptionIfError)
        {
            if (exceptionIfError)
            {
                throw new Exception(msg);
            }
        }

        public XElement Sort(IEnumerable<XElement> sortedTopViews, IEnumerable<XElement> sortedContainer, bool exceptionIfError = false)
        {
            // Make TopViews and Container List as List for easier Handling
            List<XElement> tvList = sortedTopViews.ToList();
            List<XElement> cList = sortedContainer.ToList();

            // Snapshot of the containers before sorting; the lookups below search this list, not
            // the rebuilt output.
            _listOfUnSortedContainer = _containers.Elements("Container").ToList();
            // A fresh list each call, since the last one now stands in the document as home's
            // Channels.
            _rootElement = new XElement("Channels");

            // Get the TopView which is called "home"
            XElement home = GetContainerIndex("top");
            // Home not found, end Sortmethod
            if (home == null)
            {
                // Without the "top" container there is nothing to sort, so null is returned and
                // nothing is changed.
                HandleException("home element not found", exceptionIfError);
                return null;
            }
            // get all Channels in home
            XElement homeChannels = home.Element("Channels");
            // No Channels in Home, end Sortmethod
            if (homeChannels == null)
            {
                HandleException("home element has no channels", exceptionIfError);
                return null;
            }

            // List with all Channels in Home
            List<XElement> homeChannelsList = homeChannels.Elements("Channel").ToList();

            // Loop all TopView Elements
            foreach (XElement topview in tvList)
            {
                // Any failure in one entry, including a duplicate Index from SingleOrDefault or an
                // exception raised through HandleException, is rethrown as a generic exception
                // that drops the original.
                try
                {
                    XElement id;
                    //Container as TopView
                    if ((id = topview.Element("containerId")) != null)
                    {
                        string idValue = id.Value;
                        // The containerId must also appear as a channel Index in home, since a
                        // topView container is shown as a channel on the home page.
                        XElement channel = ChannelAttributeFromList(homeChannelsList, "Index", idValue);
                        if (channel != null)
                        {
                            // find the sorted Channels
                            XElement container = GetTopViewIndex(idValue);
                            if (container != null)
                            {
                                // Sort the found Containerchannels
                                SortContainer(container, cList);
                            }
                            else
                            {
                                // The home channel is still moved into place even when its
                                // container cannot be found; only its inner order is left
                                // unchanged.
                                _errors++;
                                HandleException("element with index-(" + idValue + ") not found", exceptionIfError);
                            }
                            // commit to _rootElement and remove from HomeChannels
                            _rootElement.Add(channel);
                            // Removed from the working list so the trailing loop does not add it a
                            // second time.
                            homeChannelsList.Remove(homeChannelsList.First(x => x.Attribute("Index").Value == idValue));
                        }
                        else
                        {
                            HandleException("element with index-(" + idValue + ") not found", exceptionIfError);
                            _errors++;
                        }
                    }
                    //Channel as TopView
                    else if ((id = topview.Element("index")) != null)
                    {
                        string idValue = id.Value;
                        XElement channel = ChannelAttributeFromList(homeChannelsList, "Index", idValue);
                        if (channel != null)
                        {
                            _rootElement.Add(channel);
                            homeChannelsList.Remove(homeChannelsList.First(x => x.Attribute("Index").Value == idValue));
                        }
                        else
                        {
                            HandleException("element with index-(" + idValue + ") not found", exceptionIfError);
                            _errors++;
                        }
                    }
                    else
                    {
                        // An entry with neither containerId nor index is only counted.
                        _errors++;
                    }
                }
                catch (Exception)
                {
                    // Not reached for entries that fail only by counting; those continue with the
                    // next entry.
                    throw new Exception("an exception occured in sort method");
                }
            }
            // Add all Channels in home which aren't referenced by a TopView to the end of the sorted list
            foreach (XElement hc in homeChannelsList)
            {
                _rootElement.Add(hc);
            }
            // Swaps the rebuilt list into the document, so _containers itself is changed and
            // returned.
            homeChannels.ReplaceWith(_rootElement);

            return _containers;
        }

        public XElement Root()
        {
            return _rootElement;
        }

        /// <summary>
        /// Sorts the Channels in a given container
        /// </summary>
        /// <param name="top">Topview Element with (messy) Channels</param>
        /// <param name="sorted">Sorted Container List</param>
        public XElement SortContainer(XElement top, List<XElement> sorted)
        {
            // get Channels of TopView
            XElement channels = top.Element("Channels");
            // A container without Channels is returned unchanged.
            if (channels == null)
            {
                return top;
            }
            // New Element for finished import
            XElement finChannels = new XElement("Channels");
            // List with TopView Channels
            List<XElement> chList = channels.Elements("Channel").ToList();

            // Index of the TopView
            string tindex = top.Attribute("Index").Value;
            // Picks the saved container whose index equals this container's Index attribute; with
            // no match, the order is left unchanged.
            XElement savedContainer = sorted.FirstOrDefault(container => container.Element("index") != null && container.Element("index").Value == tindex);
            
            // no sorted channels found, end method
            if (savedContainer == null)
            {
                return top;
            }

            // All sorted Channels
            foreach (XElement savedChannel in savedContainer.Elements("channels"))
            {
                // Saved channels whose index is absent from the container are skipped without
                // counting an error.
                try
                {
                    // Get index of Channel
                    XElement cIndex = savedChannel.Element("index");
                    if (cIndex != null)
                    {
                        string index = cIndex.Value;
                        // get Channel from Container (unsorted)
                        XElement channel = ChannelIndexFromList(chList, index);
                        // found the Channel
                        if (channel != null)
                        {
                            // remove Channel from (unsorted) container list
                            chList.Remove(chList.First(x => x.Attribute("Index").Value == index));
                            // add sorted Channel
                            finChannels.Add(channel);
                        }
                    }

                }
                catch (NullReferenceException)
                {
                    throw new Exception("an exception occured in sortContainer method");
                }
            }

            // Add Channels of missed Channel in topview to sorted list
            foreach (XElement channel in chList)
            {
                finChannels.Add(channel);
            }

            // Commit
            channels.ReplaceWith(finChannels);
            return top;
        }

        public XElement ChannelAttributeFromList(List<XElement> list, string name, string index)
        {
            try
            {
                // SingleOrDefault throws on two matching elements, and an element missing the
                // attribute throws NullReferenceException, which is not caught here.
                return list.SingleOrDefault(x => x.Attribute(name).Value == index);
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException("Channel Attribute(" + name + ")  not found (" + index + ")");
            }
        }

        public XElement ChannelIndexFromList(List<XElement> list, string index)
        {
            return ChannelAttributeFromList(list, "Index", index);
        }

        public XElement GetTopViewIndex(string index)
        {
            try
            {
                // Matches only containers marked TopView="true"; a missing TopView attribute
                // throws NullReferenceException.
                return _listOfUnSortedContainer.SingleOrDefault(x => x.Attribute("Index").Value == index && x.Attribute("TopView").Value.Equals("true"));
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException("TopView Element Index not found (Index = " + index + ")");
            }
        }

        public XElement GetContainerIndex(string index)
        {
            try
            {
                return _listOfUnSortedContainer.SingleOrDefault(x => x.Attribute("Index").Value == index);
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException("Element Index not found (Index = " + index + ")");
            }
        }
    }
}
