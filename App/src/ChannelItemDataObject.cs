/*
 * Holds one channel's number and name with a list of child entries of the same type, so channels
 * can nest into a tree.
 */
using System.Collections.Generic;

namespace solnevo
{
    public class ChannelItemDataObject
    {
        private readonly int _channel;
        private readonly string _name;
        protected List<ChannelItemDataObject> _subChannelDataObjects;
        public ChannelItemDataObject(
            int channel,
            string name
            )
        {
            _channel = channel;
            _name = name;
            _subChannelDataObjects = new List<ChannelItemDataObject>();
        }

        public int Channel => _channel;
        public string Name => _name;

        public List<ChannelItemDataObject> SubChannels
        {
            get { return _subChannelDataObjects; }
            // The setter stores the caller's list reference, so later changes to that list show
            // through SubChannels.
            set { _subChannelDataObjects = value; }
        }
    }
}
