/*
 * Collects the outcome of comparing configurations: a list of changed channels plus true-only
 * markers for RTC, container, deleted and added changes. Callers record through Add and the
 * setters, then query through the properties, GetChannels and HasChanged. Nothing resets a marker,
 * so one instance accumulates changes for its whole life.
 */
using System.Collections.Generic;
using System.Linq;

namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    public class ConfigChangeResult
    {
        /// <summary>
        /// Holds at most one item per container and index pair, because Add merges repeated changes
        /// into the existing item.
        /// </summary>
        private readonly List<ChannelChangeItem> _changedChannels = new List<ChannelChangeItem>();

        private bool rtcChanged;
        private bool containerIsChanged;

        private bool channelsBeenDeleted;

        private bool channelsBeenAdded;

        public ConfigChangeResult()
        {
        }

        public List<ChannelChangeItem> ChannelsWithChangedTopView
        {
            get { return _changedChannels.Where(c => c.IsTopViewChanged).ToList(); }
        }

        public bool HasChannelsChanged
        {
            get { return this._changedChannels.Count > 0; }
        }

        public bool HasRtcChanged
        {
            get { return rtcChanged; }
        }

        public bool HasContainerChanged
        {
            get { return containerIsChanged; }
        }

        public bool IsChannelsBeenDeleted
        {
            get { return channelsBeenDeleted; }
        }

        public bool IsChannelsBeenAdded
        {
            get { return channelsBeenAdded; }
        }

        public void AddRtcIsChanged()
        {
            this.rtcChanged = true;
        }

        public void SetContainerIsChanged()
        {
            this.containerIsChanged = true;
        }

        public void SetChannelsBeenDeleted()
        {
            this.channelsBeenDeleted = true;
        }

        public void SetChannelsBeenAdded()
        {
            this.channelsBeenAdded = true;
        }

        /// <summary>
        /// Adds the change to the list of change events.
        /// </summary>
        /// <param name="containerIndex">index of container.</param>
        /// <param name="index">index of the channel.</param>
        /// <param name="type">cause of the change.</param>
        public void Add(int containerIndex, string index, ChannelChangeType type)
        {
            // Finds an item with the same container index and index string. If one exists, the new
            // flag is ORed into the first match instead of adding a duplicate.
            var change = _changedChannels.Where(c => c.Is(containerIndex, index)).ToList();

            if (change.Any())
            {
                change[0].AddFlag(type);
            }
            else
            {
                _changedChannels.Add(new ChannelChangeItem(containerIndex, index, type));
            }

            // Matches the passed type exactly, not the merged flags. A combined value such as
            // Deleted | TopView sets neither marker, while Added alone sets the added marker even
            // when the item already existed.
            switch (type)
            {
                case ChannelChangeType.Deleted:
                    this.SetChannelsBeenDeleted();
                    break;
                case ChannelChangeType.Added:
                    this.SetChannelsBeenAdded();
                    break;
            }
        }

        /// <summary>
        /// Returns a List of ChangeItems filterd by the flag.
        /// </summary>
        /// <param name="type">Flag used for filtering.</param>
        /// <returns>Returns a List of ChangeItems.</returns>
        public List<ChannelChangeItem> GetChannels(ChannelChangeType type)
        {
            // An item is returned when it shares at least one bit with type. Urn | TopView returns
            // items with either flag, and None returns an empty list.
            return _changedChannels.Where(c => (type & c.Type) != 0).ToList();
        }

        /// <summary>
        /// Indicates if any aspect of the configurtion changed.
        /// </summary>
        /// <returns>true if something changed</returns>
        public bool HasChanged()
        {
            // Any single Add call makes this true through HasChannelsChanged, even when the
            // deleted and added markers stay false.
            return HasChannelsChanged || HasRtcChanged || HasContainerChanged || IsChannelsBeenDeleted ||
                   IsChannelsBeenAdded;
        }
    }
}
