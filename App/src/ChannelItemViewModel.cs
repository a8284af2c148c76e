/*
 * Builds a tree of channel view models that mirrors a channel data object and its sub-channels. It
 * can also cap how many child items may be checked at once. Each node creates its children
 * recursively in the constructor, so the whole subtree exists as soon as the root is built.
 * LimitCheckedChildrenCount only stores the cap. The cap is applied to the children's checked and
 * enabled states when UseLimitCheckedChildrenCount is set to true, so set the count first.
 */
using System;
using System.Linq;

namespace solnevo
{
    public class ChannelItemViewModel : TreeViewItemViewModel
    {
        protected bool _useLimitCheckedChildrenCount;
        protected int _limitCheckedChildrenCount;

        private readonly ChannelItemDataObject _dataObject;

        public ChannelItemViewModel(ChannelItemDataObject dataObject, ChannelItemViewModel parent = null)
          : base(parent, true)
        {
            _dataObject = dataObject;

            _useLimitCheckedChildrenCount = false;
            // -1 means no cap. The setter below treats any value of -1 or lower the same way.
            _limitCheckedChildrenCount = -1;

            // Runs after _dataObject is assigned because LoadChildren reads its SubChannels.
            LoadChildren();
        }

        public int Channel => _dataObject.Channel;
        public string Name => _dataObject.Name;

        public bool UseLimitCheckedChildrenCount
        {
            get
            {
                return _useLimitCheckedChildrenCount;
            }
            set
            {
                _useLimitCheckedChildrenCount = value;

                // Turning the limit off clears the cap and re-enables every child.
                if (!value)
                {
                    _limitCheckedChildrenCount = -1;

                    foreach (TreeViewItemViewModel obj in Children)
                    {
                        if (!obj.IsEnabled)
                        {
                            obj.IsEnabled = true;
                        }
                    }

                    IsCheckable = true;
                }
                else
                {
                    if (_limitCheckedChildrenCount > -1)
                    {
                        // A cap at or above the child count can never be exceeded, so all children
                        // stay enabled.
                        if (_limitCheckedChildrenCount >= Children.Count)
                        {
                            foreach (TreeViewItemViewModel obj in Children)
                            {
                                if (!obj.IsEnabled)
                                {
                                    obj.IsEnabled = true;
                                }
                            }

                            IsCheckable = true;
                        }
                        else
                        {
                            // Worked example: cap 2 with 4 checked children gives -2, and the
                            // backward loop unchecks and disables the last two checked children.
                            // Cap 3 with 1 checked gives 2, which leaves unchecked children
                            // enabled.
                            int remCheckedChilds = _limitCheckedChildrenCount - CheckedChildrenCount;

                            // The walk runs from the last child, so the earliest checked children
                            // are the ones kept. An unchecked child is enabled only while checks
                            // remain; once the count reaches 0 it is disabled.
                            for (int signalIndex = Children.Count - 1; signalIndex > -1; signalIndex--)
                            {
                                TreeViewItemViewModel obj = Children[signalIndex];
                                if (!obj.IsChecked)
                                {
                                    obj.IsEnabled = remCheckedChilds > 0;
                                }
                                else if (remCheckedChilds < 0)
                                {
                                    obj.IsChecked = false;
                                    obj.IsEnabled = false;
                                    remCheckedChilds++;
                                }
                            }

                            IsCheckable = false;
                        }
                    }
                    else
                    {
                        IsCheckable = true;
                    }
                }
            }
        }

        public int LimitCheckedChildrenCount
        {
            get
            {
                return _limitCheckedChildrenCount;
            }
            set
            {
                // Storing the value does not change the children. Set UseLimitCheckedChildrenCount
                // to true afterwards to apply it.
                _limitCheckedChildrenCount = value;
            }
        }
        protected override void LoadChildren()
        {
            foreach (var it in _dataObject.SubChannels)
            {
                Children.Add(new ChannelItemViewModel(it, this));
            }
        }
    }
}
