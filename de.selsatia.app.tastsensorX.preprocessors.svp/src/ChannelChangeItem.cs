/*
 * Holds one changed channel, keyed by a container index plus a string channel index. Its change
 * flags accumulate as more changes for the same channel arrive. From that key it derives a
 * "container-index" top-view string and a numeric timer position.
 */
namespace de.selsatia.app.tastsensorX.preprocessors.svp
{
    using System;

    /// <summary>
    /// Flags that specify properties of a channel item that has been changed.
    /// </summary>
    [Flags]
    public enum ChannelChangeType
    {
        /// <summary>
        /// Each value is a distinct bit, so values combine with | and are tested with &amp;.
        /// </summary>
        None = 0,
        TopView = 1,
        Urn = 2,
        Deleted = 4,
        Added = 8,
    }

    /// <summary>
    /// Item that represents a config change.
    /// </summary>
    public class ChannelChangeItem
    {
        private ChannelChangeType _type;
        private int _containerIndex;
        private string _index = string.Empty;

        private readonly int TimerStridePerContainer = 25;

        public ChannelChangeItem(int containerIndex, string index, ChannelChangeType type)
        {
            this._containerIndex = containerIndex;
            this._index = index;
            this._type = type;
        }

        public bool IsTopViewChanged
        {
            get { return (_type & ChannelChangeType.TopView) == ChannelChangeType.TopView; }
        }

        public ChannelChangeType Type
        {
            get { return _type; }
        }

        public int ContainerIndex
        {
            get { return _containerIndex; }
        }

        public string Index
        {
            get { return _index; }
        }

        public int TimerCount
        {
            // Container 2 with Index "7" gives 2 * 25 + 7 = 57. int.Parse throws if Index is not
            // an integer.
            get { return _containerIndex * this.TimerStridePerContainer + int.Parse(_index); }
        }

        public void AddFlag(ChannelChangeType type)
        {
            // OR only adds bits, so repeating a flag changes nothing and no flag is ever cleared.
            _type = _type | type;
        }

        public string GetTopViewIndex()
        {
            return string.Format("{0}-{1}", _containerIndex, _index);
        }

        public bool Is(int containerIndex, string index)
        {
            // Plain string comparison, so "07" and "7" count as different channels here.
            return _containerIndex == containerIndex && _index == index;
        }
    }
}
