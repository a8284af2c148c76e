/*
 * Keeps one sdk.FrameMap per channel number in a dictionary filled once in the constructor, and
 * sends pushes, peeks, pops and resets to the map for the given channel. Each operation has a
 * plain body plus a same-named overload with a trailing locked flag that passes that body to
 * _la.access. A frame's channel comes from its HostCamera value, and a channel without a key
 * yields null or false instead of a new map. Disposal disposes the maps and drops the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

using sdk;

using System.Runtime.CompilerServices;


namespace solnevo
{
    public class ChannelFrameMap : sdk.DisposableBase
    {
        public static readonly int MAX_CHANNELS = 64;

        private Dictionary<int, sdk.FrameMap> _container;

        public ChannelFrameMap()
        {
            // Adds one key for each value sdk.Range.of(0, MAX_CHANNELS) yields, each with its own
            // new FrameMap; no member below adds keys later, so the set of channels is fixed here.
            _container = sdk.FluentDict<int, sdk.FrameMap>.create().from().array(sdk.Range.of(0, MAX_CHANNELS))
                         ._foreach((c, k, v) => { c.Add(k, v); }, (k) => { return new sdk.FrameMap(); }).get();

        }

        public int Count
        {
            // The named argument selects the overload that goes through _la.access rather than the
            // plain count() body.
            get { return count(locked: true); }
        }

        /// <summary>
        /// The locked overloads route through _la.access; the bool argument passed first is
        /// true for calls that modify state and false for read-only calls.
        /// </summary>
        public void reset(sdk.ChannelSet chs, bool locked = false)
        {
            _la.access<sdk.ChannelSet>(true, reset, chs, locked);
        }
        public void reset()
        {
            // With one argument, C# prefers the overload that has no defaulted parameter, so this
            // runs the plain body with a null set, which resets every channel's map.
            reset(null);
        }
        public void reset(sdk.ChannelSet chs)
        {
            // Returns quietly once disposal has set the dictionary to null.
            if (_container == null)
            {
                return;
            }
            if (chs != null)
            {
                // Only channels that are both keys here and members of chs are reset; numbers in
                // chs without a key are skipped.
                foreach (int ch in _container.Keys)
                {
                    if (chs.Contains(ch))
                    {
                        var fm = _container[ch];
                        if (fm != null)
                        {
                            fm.reset();
                        }
                    }

                }
            }
            else
            {
                foreach (var fm in _container.Values)
                {
                    if (fm != null)
                    {
                        fm.reset();
                    }
                }
            }
        }

        public sdk.FrameMap findFrameMap(int channel, bool locked = false)
        {
            return _la.access<int, sdk.FrameMap>(findFrameMap, channel, locked);
        }
        public sdk.FrameMap findFrameMap(int channel)
        {
            sdk.FrameMap frameMap = null;
            // An unknown channel gives null instead of a KeyNotFoundException from the indexer.
            if (_container.ContainsKey(channel))
            {
                frameMap = _container[channel];
            }
            return frameMap;
        }

        public FrameElement popFrame(int channel, long dts, bool locked = false)
        {
            return _la.access<int, long, FrameElement>(true, popFrame, channel, dts, locked);
        }
        // atomic
        public FrameElement popFrame(int channel, long dts)
        {
            FrameElement fe = null;
            if (_container.ContainsKey(channel))
            {
                // Removal happens inside the channel's FrameMap; a channel without a key leaves
                // null for the caller.
                fe = _container[channel].find_and_remove(dts);
            }
            return fe;
        }

        public FrameElement peekFrame(int channel, long dts, bool locked = false)
        {
            return _la.access<int, long, sdk.FrameElement>(false, peekFrame, channel, dts, locked);
        }

        // atomic
        public FrameElement peekFrame(int channel, long dts)
        {
            FrameElement fe = null;
            if (_container.ContainsKey(channel))
            {
                fe = _container[channel].find(dts);
            }
            return fe;
        }

        public bool pushFrame(sdk.FrameElement fe, bool locked = false)
        {
            return _la.access<sdk.FrameElement, bool>(true, pushFrame, fe, locked);
        }
        // atomic
        public bool pushFrame(sdk.FrameElement fe)
        {
            bool rc = false;
            if (fe != null)
            {
                // A null frame, or a HostCamera value with no key, returns false without storing
                // anything.
                int ch = fe.HostCamera;
                if (_container.ContainsKey(ch))
                {
                    // The result is whatever insert_frame_force reports for the insert.
                    rc = _container[ch].insert_frame_force(fe);
                }
            }
            return rc;
        }

        public int count(bool locked = false)
        {
            return _la.access<int>(-1, count, locked);
        }
        public int count()
        {
            return _container.Count;
        }
        protected override void onDisposingManaged(bool disposing)
        {
            foreach (var fm in _container.Values)
            {
                if (fm != null)
                {
                    fm.Dispose();
                }
            }
            // Clearing and nulling after disposing the maps makes later reset calls return early.
            _container.Clear();
            _container = null;
        }
    }
}
