/*
 * Keeps frame elements in a dictionary keyed by their Tick cast to long. Each operation has a
 * plain form that works on the dictionary directly and a form taking a bool that hands the plain
 * form and the flag to _la.access. insert_frame respects the settable capacity and refuses new
 * frames when full. insert_frame_force instead evicts the entry with the smallest tick once 16
 * entries are held.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sdk
{
    /*
     * 
     * 프레임 정보를 저장하는 맵 
     * 씨드된 틱으로 저장한다..
     */
    public class FrameMap : DisposableBase
    {
        /// <summary>
        /// Limit used by insert_frame_force, and the starting value of _capacity.
        /// </summary>
        public static readonly int DEFAULT_CAPACITY = 16;

        Dictionary<long, FrameElement> _map;
        int _capacity = 0;

        /// <summary>
        /// Both accessors call the forms that take the flag, passing true.
        /// </summary>
        public int Capacity { get { return capacity(true); } set { setCapacity(value, true); } }

        public FrameMap()
        {
            _capacity = FrameMap.DEFAULT_CAPACITY;
            _map = new Dictionary<long, FrameElement>();
        }

        public void reset(bool locked = false)
        {
            _la.access(true, reset, locked);
        }

        public void reset()
        {
            _map.Clear();
        }

        public int count(bool locked = false)
        {
            return _la.access<int>(-1, count, locked);
        }

        public int count()
        {
            return _map.Count;
        }

        /// <summary>
        /// Returns null when no element is stored under the key.
        /// </summary>
        public FrameElement find(long key)
        {
            FrameElement fe = null;
            if (_map.ContainsKey(key))
                fe = _map[key];
            return fe;
        }
        public FrameElement find(long key, bool lockThis)
        {
            return _la.access((long x) => find(x), key, lockThis);
        }


        /// <summary>
        /// Same as find, but also removes the element it returns.
        /// </summary>
        public FrameElement find_and_remove(long key)
        {
            FrameElement fe = null;
            if (_map.ContainsKey(key))
            {
                fe = _map[key];
                _map.Remove(key);
            }
            return fe;
        }

        public FrameElement find_and_remove(long key, bool lockThis)
        {
            return _la.access(true, (long x) => find_and_remove(x), key, lockThis);
        }

        /// <summary>
        /// Returns false and changes nothing when the tick is already present. The limit here is
        /// DEFAULT_CAPACITY, not _capacity. Example: with 16 entries at ticks 100 to 115, inserting
        /// tick 200 removes 100 and stores 200.
        /// </summary>
        public bool insert_frame_force(FrameElement fe)
        {
            bool bRet;
            if (bRet = !_map.ContainsKey((long)fe.Tick))
            {
                if (_map.Count < DEFAULT_CAPACITY)
                    _map.Add((long)fe.Tick, fe);
                else
                {
                    // 가장 작은 프레임을 찾는다 
                    Int64 minTick = PARAMD_DECODERS_RESULT.INVALID_DTS;
                    foreach (Int64 key in _map.Keys)
                    {
                        // INVALID_DTS marks that no key has been seen yet, so the first key read
                        // always becomes the candidate.
                        if ((minTick > key) || (minTick == PARAMD_DECODERS_RESULT.INVALID_DTS))
                            minTick = key;
                    }
                    if (minTick > PARAMD_DECODERS_RESULT.INVALID_DTS)
                    {
                        // The entry with the smallest key is replaced by fe stored under fe.Tick.
                        _map.Remove(minTick);
                        _map.Add((long)fe.Tick, fe);
                    }
                }
            }
            return bRet;
        }

        public bool insert_frame_force(FrameElement fe, bool lockThis)
        {
            return _la.access(true, (FrameElement x) => insert_frame_force(x), fe, lockThis);
        }

        public bool insert_frame(FrameElement fe)
        {
            // Fails without evicting anything when the map already holds _capacity entries or the
            // tick is already taken.
            bool bRet = (_map.Count < _capacity) && !_map.ContainsKey((long)fe.Tick);
            if (bRet) _map.Add((long)fe.Tick, fe);
            return bRet;
        }

        public bool insert_frame(FrameElement fe, bool lockThis)
        {
            return _la.access(true, (FrameElement x) => insert_frame(x), fe, lockThis);
        }

        public int capacity(bool locked = false)
        {
            return _la.access(-1, capacity, locked);
        }

        public int capacity()
        {
            return _capacity;
        }

        public int setCapacity(int value, bool locked = false)
        {
            return _la.access<int, int>(true, -1, setCapacity, value, locked);
        }

        public int setCapacity(int value)
        {
            // Returns the previous capacity. Lowering it removes no stored entries; insert_frame
            // simply refuses until the count drops below the new value.
            return System.Threading.Interlocked.Exchange(ref _capacity, value);
        }

        protected override void onDisposingManaged(bool disposing)
        {
            // After this, any call that touches the map throws NullReferenceException.
            _map = null;
        }
    }
}
