using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using System.Runtime.CompilerServices;
using System.Threading;

using sdk;

namespace solnevo
{
    /// <summary>
    /// An ordered store of frames keyed by camera, stream and spot. Because it is a
    /// SortedDictionary, peek and pop return the smallest key, not the oldest arrival.
    /// </summary>
    public class ChronoQueue : DisposableBase
    {
        public const int MAX_CHANNELS = 64; // size of hard disk input channels
        public const long DEFAULT_CAPACITY = 1024; // default max number of fps to keep

        private long _capacity;
        private SortedDictionary<sdk.CameraStreamSpot, sdk.FrameElement> _container;

        public ChronoQueue()
        {
            _capacity = DEFAULT_CAPACITY;
            _container = new SortedDictionary<sdk.CameraStreamSpot, sdk.FrameElement>();
        }
        public ChronoQueue(long capacity)
        {
            _capacity = capacity;
            _container = new SortedDictionary<sdk.CameraStreamSpot, sdk.FrameElement>();
        }

        public bool push(sdk.FrameElement e)
        {
            bool rc = false;
            if ((_container != null) && (e != null))
            {
                // When the store is full, push returns false and the frame is not stored, so the
                // caller still owns it.
                if (_container.Count < _capacity)
                {
                    sdk.CameraStreamSpot cs_spot = new sdk.CameraStreamSpot(e.HostCamera, e.StreamId, e.Spot);
                    if (cs_spot.Valid && e.Valid)
                    {
                        // If a camera, stream and spot key is already present, the first frame
                        // stays and the new one is refused with false.
                        if (!_container.ContainsKey(cs_spot))
                        {
                            _container.Add(cs_spot, e);
                            rc = true;
                        }
                        else
                        {
                            sdk.Profile.printScreen(1, "Weired.. why receive already fed spot and camera");
                        }
                    }
                }
            }
            return rc;
        }
        public bool push(sdk.FrameElement e, bool locked)
        {
            return _la.access<sdk.FrameElement, bool>(true, push, e, locked);
        }

        public sdk.FrameElement peek()
        {
            sdk.FrameElement fe = null;
            if ((_container != null) && (_container.Count > 0))
            {
                foreach (var kv in _container)
                {
                    fe = kv.Value;
                    break;
                }
            }
            return fe;
        }
        public sdk.FrameElement peek(bool locked)
        {
            return _la.access<sdk.FrameElement>(peek, locked);
        }

        public sdk.FrameElement pop()
        {
            sdk.FrameElement fe = null;
            if ((_container != null) && (_container.Count > 0))
            {
                // The loop breaks right after Remove, so the dictionary is never enumerated after
                // it changes.
                foreach (var kv in _container)
                {
                    fe = kv.Value;
                    _container.Remove(kv.Key);
                    break;
                }
            }
            return fe;
        }
        public sdk.FrameElement pop(bool locked)
        {
            return _la.access<sdk.FrameElement>(true, pop, locked);
        }

        public void clear(bool dispose)
        {
            if ((_container != null) && (_container.Count > 0))
            {
                if (dispose)
                {
                    foreach (var kv in _container)
                    {
                        // With dispose true, each stored frame is disposed before the store is
                        // cleared; with false, the caller keeps ownership of the frames.
                        kv.Value.Dispose();
                    }
                }
                _container.Clear();
            }
        }
        public void clear(sdk.ChannelSet chs, bool dispose)
        {
            if (_container != null)
            {
                if (chs == null)
                {
                    clear(dispose);
                    return;
                }
                // Keys are collected first and removed in a second pass, because removing from a
                // SortedDictionary while enumerating it throws.
                List<sdk.CameraStreamSpot> key_to_remove = new List<sdk.CameraStreamSpot>();
                foreach (var kv in _container)
                {
                    if (kv.Key != null)
                    {
                        if (sdk.CameraSpot.validCamera(kv.Key.Camera) && chs.Contains(kv.Key.Camera))
                        {
                            key_to_remove.Add(kv.Key);
                        }
                    }
                }
                foreach (var key in key_to_remove)
                {
                    if (_container.ContainsKey(key))
                    {
                        FrameElement fe = _container[key];
                        _container.Remove(key);
                        if (dispose)
                        {
                            fe.Dispose();
                        }
                    }
                }
            }
        }
        public void clear(sdk.ChannelSet chs, bool dispose, bool locked)
        {
            _la.access<ChannelSet, bool>(true, clear, chs, dispose, locked);
        }

        public void clear(bool dispose, bool locked)
        {
            _la.access<bool>(true, clear, dispose, locked);
        }

        public int count()
        {
            // Returns -1 after cleanup, to tell a released store apart from an empty one.
            int rc = -1;
            if (_container != null)
            {
                rc = _container.Count;
            }
            return rc;
        }
        public int count(bool locked)
        {
            return _la.access<int>(-1, count, locked);
        }

        public void cleanup()
        {
            clear(false);
            // The frames are not disposed here; only the references are released.
            _container = null;
        }

        protected override void onDisposingManaged(bool disposing)
        {
            cleanup();
        }
    }

    // This object is thread safe
    //      Bridge Parser(provider) -> FrameQueue - > Format-Controller(consumer)
    //      - Provider thread을 지원 channel 갯수 만큼 동시 사용할 경우
    //        unmanaged 메모리 튜닝에 문제가 발생 한다.
    public class FrameQueueMap : DisposableBase
    {
        public static readonly int MAX_CHANNELS = 64; // Max hard-drived channels, somewhat INVALID in Settings()

        // Channel Frame Queue
        private Dictionary<int, FrameQueue> _container;        // key: channel num, value: queue:[FrameElement]
        /// <summary>
        /// Keeps the arrival order across all channels. Every real frame here is also held in its
        /// channel FrameQueue, and Invalid and End markers live only here.
        /// </summary>
        private Queue<sdk.FrameElement> _videoQueue; // dts based event driven 
        private long _capacity;

        // Stopwatch to control if there is no input frame for queue size greater than 0 and less than
        // player preload frame for more than 0.3 sec
        private Stopwatch _sw;

        // Set of enabled/selected camera-stream pairs
        private ChannelStreamSet _chss;

        public FrameQueueMap()
            : this(480)
        {
        }
        public FrameQueueMap(int queueCapacity = 480)
        {
            // The shared arrival queue holds at most 64 times the per-channel capacity, for
            // example 64 * 480 = 30720 entries.
            _capacity = MAX_CHANNELS * queueCapacity;
            _container = new List<int>().addRange(0, MAX_CHANNELS - 1).transform(
                (int idx) =>
                {
                    return new FrameQueue((long)queueCapacity);
                }, new Dictionary<int, FrameQueue>());

            _videoQueue = new Queue<FrameElement>();
            _sw = new Stopwatch();

            _chss = new ChannelStreamSet();

        }

        public void resetCapacity(int queueCapacity)
        {
            _capacity = MAX_CHANNELS * queueCapacity;
            // The new map is swapped in before the old one is disposed, so a reader that does not
            // lock sees either a whole old map or a whole new one.
            var prev = Interlocked.Exchange(ref _container,
                new List<int>().addRange(0, MAX_CHANNELS - 1).transform(idx => new FrameQueue((long)queueCapacity), new Dictionary<int, FrameQueue>())
                );
            if (prev != null)
            {
                prev.disposeValues().Clear();
            }

            // Any frames still waiting in the arrival queue are dropped without being disposed.
            Interlocked.Exchange(ref _videoQueue, new Queue<FrameElement>())?.Clear();
        }

        public void cleanup()
        {
            sdk.Reference.nullify(ref _videoQueue)?.Clear();
            sdk.Reference.nullify(ref _container)?.disposeValues()?.Clear();
            sdk.Reference.nullify(ref _chss)?.Clear();
        }
        public void setChannelStreamSet(sdk.ChannelStreamSet chss)
        {
            _chss?.reset(chss);
        }
        public void setChannelStreamSet(sdk.ChannelStreamSet chss, bool locked)
        {
            _la.access<ChannelStreamSet>(true, setChannelStreamSet, chss, locked);
        }
        public void setChannelStream(sdk.ChannelStream cs)
        {
            _chss?.setStreamAt(cs.Channel, (byte)cs);
        }
        public void setChannelStream(sdk.ChannelStream cs, bool locked)
        {
            _la.access<ChannelStream>(true, setChannelStream, cs, locked);
        }

        public void clear(bool locked)
        {
            clear(null, locked);
        }
        public void clear(sdk.ChannelSet chs, bool locked)
        {
            _la.access<ChannelSet>(true, clear, chs, locked);
        }
        public void clear(sdk.ChannelSet chs)
        {
            if (_videoQueue != null)
            {
                if (chs == null)
                {
                    _videoQueue.Clear();
                }
                else
                {
                    // Rebuilding the queue keeps the arrival order of the frames from channels
                    // that are not being cleared.
                    Queue<sdk.FrameElement> remains = new Queue<FrameElement>();
                    while (_videoQueue.Count > 0)
                    {
                        var fe = _videoQueue.Dequeue();
                        if (!chs.Contains(fe.HostCamera))
                        {
                            remains.Enqueue(fe);
                        }
                    }
                    _videoQueue = remains;
                }
            }

            if (_container != null)
            {
                // When chs is null, the inner loop clears every queue once for each key, which
                // repeats the same clear 64 times.
                foreach (var ch in _container.Keys)
                {
                    if (chs != null)
                    {
                        if (chs.Contains(ch))
                        {
                            var vc = _container[ch];
                            if (vc != null)
                            {
                                vc.clear(true);
                            }
                        }
                    }
                    else
                    {
                        foreach (var vc in _container.Values)
                        {
                            vc.clear(true);
                        }
                    }
                }
            }
        }

        /*
        @brief Pop the frame at the top(the front of the queue)
        @pre Accessor of this object can invoke simply this method without worry about thread safety. 
        @post No pre/post condtions.
        @warn Return null if the top of the queue is protect object like Invalid and End 
        @return The poped frame element
        */
        public sdk.FrameElement pop(bool locked)
        {
            return _la.access<sdk.FrameElement>( /* update */ true, pop, locked);
        }
        public sdk.FrameElement pop()
        {
            // The front entry is removed only when it is a marker or when it matches the head of
            // its channel queue. Otherwise null is returned and the entry stays queued.
            sdk.FrameElement fe = (_videoQueue.Count > 0) ? _videoQueue.Peek() : null;
            if (fe != null)
            {
                if ((fe.FrameType == sdk.FrameElement.Invalid.FrameType) || (fe.FrameType == sdk.FrameElement.End.FrameType))
                {
                    _videoQueue.Dequeue();
                }
                else
                {
                    int ch = fe.HostCamera;
                    if (_container.ContainsKey(ch))
                    {
                        FrameQueue channel_queue = _container[ch];
                        if (channel_queue != null)
                        {
                            var top_fe = channel_queue.peek();

                            // A match is accepted either by the same camera, stream and spot or by
                            // the same reference. The message is logged even when the spots match.
                            bool spot_ok = (top_fe.CameraStreamSpot == fe.CameraStreamSpot);
                            bool ref_ok = ReferenceEquals(top_fe, fe);
                            if (!ref_ok)
                            {
                                sdk.Profile.printScreen(1, "reference not equal!");
                            }
                            if (spot_ok || ref_ok)
                            {
                                channel_queue.pop();
                                _videoQueue.Dequeue();
                            }
                            else
                            {
                                fe = null;
                            }
                        }
                    }
                }
            }
            return fe;
        }
        public sdk.FrameElement peek(bool locked)
        {
            return _la.access<sdk.FrameElement>(peek, locked);
        }
        // Get the frame at the top(the front of the queue) without poping
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return The frame element at the top(front of the queue), return null if the top is protect object like Invalid and End
        public sdk.FrameElement peek()
        {
            sdk.FrameElement fe = (_videoQueue.Count > 0) ? _videoQueue.Peek() : null;
            if (fe != null)
            {
                if ((fe.FrameType == sdk.FrameElement.Invalid.FrameType) || (fe.FrameType == sdk.FrameElement.End.FrameType))
                {
                    ;
                }
                else
                {
                    int ch = fe.HostCamera;
                    if (_container.ContainsKey(ch))
                    {
                        FrameQueue channel_queue = _container[ch];
                        if (channel_queue != null)
                        {
                            var top_fe = channel_queue.peek();
                            bool spot_ok = (top_fe.CameraStreamSpot == fe.CameraStreamSpot);
                            bool ref_ok = ReferenceEquals(top_fe, fe);
                            if (!ref_ok)
                            {
                                sdk.Profile.printScreen(1, "reference not equal!");
                            }
                            if (!spot_ok && !ref_ok)
                            {
                                fe = null;
                            }
                        }
                    }
                }
            }
            return fe;
        }
        /*
        @brief Push a frame
        @pre Accessor of this object can invoke simply this method without worry about thread safety. 
        @post No pre/post condtions.
        @warn No operations.
        @return true on success, otherwise error
        */
        public bool push(sdk.FrameElement e, bool locked)
        {
            return _la.access<sdk.FrameElement, bool>(/* update */ true, push, e, locked);
        }
        public bool push(sdk.FrameElement e)
        {
            bool rc = false;
            if (e != null)
            {
                // Markers skip the channel queues and go only into the arrival queue.
                if ((e.FrameType == sdk.FrameElement.Invalid.FrameType) || (e.FrameType == sdk.FrameElement.End.FrameType))
                {
                    _videoQueue.Enqueue(e);
                }
                else
                {
                    byte ch = e.HostCamera;
                    if (_container.ContainsKey(ch))
                    {
                        var cs = _chss.stream(ch);
                        // A frame from a stream that is not enabled for its channel is flagged
                        // Discard, and push returns false.
                        if ((cs == null) || !cs.Contains(e.StreamId))
                        {
                            e.Discard = true;
                        }
                        else
                        {
                            var channel_queue = _container[ch];
                            if (channel_queue != null)
                            {
                                // While the channel queue is discarding, an accepted frame is
                                // queued without checking the overall capacity, and a refused
                                // frame is flagged Discard.
                                if (channel_queue.Discard)
                                {
                                    if (rc = channel_queue.push(e))
                                    {
                                        _videoQueue.Enqueue(e);
                                    }
                                    else
                                    {
                                        e.Discard = true;
                                    }
                                }
                                else
                                {
                                    // When the arrival queue is full, the frame is not added to
                                    // its channel queue nor to the arrival queue, and push
                                    // returns false.
                                    if ((_videoQueue.Count < _capacity) && (rc = channel_queue.push(e)))
                                    {
                                        _videoQueue.Enqueue(e);
                                    }
                                }
                            } // if
                        }
                    } // if
                }
            } // if
            return rc;
        }

        // no thread-safe to lookup about given frame. JUST visit case
        public sdk.FrameElement at(int ch, int idx)
        {
            sdk.FrameElement fe = null;
            if (_container.ContainsKey(ch))
            {
                fe = _container[ch]?.at(idx);
            }
            return fe;
        }

        // Get count of frame element in the queue
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return Count of frame element in the queue
        public int count(bool locked)
        {
            return _la.access<int>(-1, count, locked);
        }
        public int count()
        {
            // Counts entries in the arrival queue, markers included. Returns -1 after cleanup.
            return (_videoQueue != null) ? _videoQueue.Count : -1;
        }

        public int count(int channel, bool locked)
        {
            return _la.access<int, int>(-1, count, channel, locked);
        }
        // Get count of channel queue
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return Count of channel queue
        public int count(int channel)
        {
            int count = -1;
            FrameQueue channel_queue;
            if (_container.TryGetValue(channel, out channel_queue))
            {
                // The channel queue takes its own lock here, so calling this through the locked
                // overload nests the two locks.
                count = channel_queue.count(true);
            }
            return count;
        }

        // Get capacity of channel queue
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return Capacity of channel queue
        public int capacity(int channel)
        {
            int capacity = 0;
            FrameQueue channel_queue;
            if (_container.TryGetValue(channel, out channel_queue))
            {
                capacity = channel_queue.capacity(true);
            }
            return capacity;
        }

        // Check capacity in use in percentage for channel queue
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return percentage value of capacity
        public float used(int channel, bool locked)
        {
            return _la.access<int, float>(-1, used, channel, locked);
        }
        // Check capacity in use in percentage
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return percentage value of capacity
        public float used(int channel)
        {
            float percent = -1;

            float q_size = (float)count(channel);
            float q_capacity = (float)capacity(channel);
            if ((q_size >= 0) && (q_capacity >= 0))
            {
                // Gives a fraction, not a percentage: 240 frames in a queue of 480 gives 0.5. A
                // capacity of 0 gives NaN or infinity.
                percent = q_size / q_capacity;
            }
            return percent;
        }

        // Check capacity in use in percentage for given channel set
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return percentage value of capacity
        public float used(sdk.ChannelSet chs, bool locked)
        {
            return _la.access<sdk.ChannelSet, float>(-1f, used, chs, locked);
        }
        // Check capacity in use in percentage
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return percentage value of capacity
        public float used(sdk.ChannelSet chs)
        {
            // With an empty set both sums are 0, so the result is 0/0, which is NaN. An unknown
            // channel adds -1 to the size.
            float percent = -1;
            float q_size = 0;
            float q_capacity = 0;
            foreach (var ch in chs)
            {
                q_size += (float)count(ch);
                q_capacity += (float)capacity(ch);
            }
            if ((q_size >= 0) && (q_capacity >= 0))
            {
                percent = q_size / q_capacity;
            }
            return percent;
        }

        public bool available(bool locked)
        {
            return _la.access<bool>(available, locked);
        }
        public bool available()
        {
            bool rc = true;
            foreach (var fq in _container.Values)
            {
                // Returns true only when every channel queue can accept more; the loop stops at
                // the first one that cannot.
                rc = fq.available();
                if (!rc) break;
            }
            return rc;
        }

        // check available to accept data
        public bool available(int channel)
        {
            bool rc = false;
            FrameQueue fq = null;
            if (_container.TryGetValue(channel, out fq))
            {
                rc = fq.available();
            }
            return rc;
        }
        public bool available(int channel, bool locked)
        {
            return _la.access<int, bool>(available, channel, locked);
        }

        // Get capacity
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return Capacity
        public long capacity(bool locked)
        {
            return _la.access<long>(-1, capacity, locked);
        }
        public long capacity()
        {
            return _capacity;
        }

        // Clear out all queues clean.
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return No return value
        public void discard(bool dispose, bool locked)
        {
            _la.access<bool>(true, discard, dispose, locked);
        }
        public void discard(bool dispose)
        {
            if (_container != null)
            {
                // An Invalid marker is left at the front after clearing, so the consumer sees a
                // break in the stream before any new frames.
                _videoQueue.Clear();
                _videoQueue.Enqueue(FrameElement.Invalid);
                foreach (var vc in _container.Values)
                {
                    vc.discard(dispose);
                }
            }
        }

        public void discard(int channel, bool dispose, bool locked)
        {
            _la.access<int, bool>(true, discard, channel, dispose, locked);
        }
        public void discard(int channel, bool dispose)
        {
            if (_container.TryGetValue(channel, out FrameQueue frame_queue))
            {
                // The channel queue is discarded first. Arrival entries for that channel survive
                // only if the channel queue still holds them after the discard.
                frame_queue.discard(dispose, true);
                Queue<FrameElement> remains = new Queue<FrameElement>();
                while (_videoQueue.Count > 0)
                {
                    var fe = _videoQueue.Dequeue();
                    if (fe != null)
                    {
                        if ((fe.HostCamera != channel) || frame_queue.contains(fe))
                        {
                            remains.Enqueue(fe);
                        }
                    }
                }
                _videoQueue = remains;
            }
        }

        public void discard(sdk.ChannelSet chs, bool dispose, bool locked)
        {
            _la.access<ChannelSet, bool>(true, discard, chs, dispose, locked);
        }
        // Clear out all queues clean for given channel set
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return No return value
        public void discard(sdk.ChannelSet chs, bool dispose)
        {
            // Records which of the requested channels actually exist, so the filter below keeps
            // frames from channels not in the map.
            var remained_fq = new Dictionary<int, FrameQueue>();
            foreach (var ch in chs)
            {
                if (_container.TryGetValue(ch, out FrameQueue frame_queue))
                {
                    frame_queue.discard(dispose, true);
                    remained_fq.Add(ch, frame_queue);
                }
            }

            {
                Queue<FrameElement> remains = new Queue<FrameElement>();
                while (_videoQueue.Count > 0)
                {
                    var fe = _videoQueue.Dequeue();
                    if (fe != null)
                    {
                        if (!chs.Contains(fe.HostCamera) || 
                                        !remained_fq.TryGetValue(fe.HostCamera, out FrameQueue frame_queue) || frame_queue.contains(fe))
                        {
                            remains.Enqueue(fe);
                        }
                    }
                }
                remained_fq.Clear();
                _videoQueue = remains;
            }
        }
        // Clear out only GoP queues for the channel
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return No return value
        public void discardGoP(int channel, bool dispose)
        {
            FrameQueue frame_queue = null;
            if (_container.TryGetValue(channel, out frame_queue))
            {
                // Frames removed from the channel's pending picture group are also taken out of
                // the arrival queue. They are disposed only after that, so no disposed frame stays
                // queued.
                Queue<FrameElement> remains = frame_queue.discardGoP(true);
                if (remains.Count > 0)
                {
                    Queue<FrameElement> queues = new Queue<FrameElement>();
                    while (_videoQueue.Count > 0)
                    {
                        var fe = _videoQueue.Dequeue();
                        {
                            if (!remains.Contains(fe))
                            {
                                queues.Enqueue(fe);
                            }
                        }
                    }
                    _videoQueue = queues;
                    if (dispose)
                    {
                        while (remains.Count > 0)
                        {
                            var fe = remains.Dequeue();
                            {
                                fe.Dispose();
                            }
                        }
                    }
                }
            }
        }

        public void discardGoP(int channel, bool dispose, bool locked)
        {
            _la.access<int, bool>(true, discardGoP, channel, dispose, locked);
        }
        // Clear out only GoP queues for given channel set
        // @pre No pre/post condtions.
        // @post No pre/post condtions.
        // @warn No operations
        // @return No return value
        public void discardGoP(sdk.ChannelSet chs, bool dispose)
        {
            if (_videoQueue.Count > 0)
            {
                var remains = new Dictionary<int, Queue<FrameElement>>();
                foreach (var ch in chs)
                {
                    FrameQueue frame_queue = null;
                    if (_container.TryGetValue(ch, out frame_queue))
                    {
                        Queue<FrameElement> fe_remained = frame_queue.discardGoP();
                        if ((fe_remained != null) && (fe_remained.Count > 0))
                        {
                            remains.Add(ch, fe_remained);
                        }
                    }
                }

                if (remains.Count > 0)
                {
                    Queue<FrameElement> queues = new Queue<FrameElement>();
                    while (_videoQueue.Count > 0)
                    {
                        var fe = _videoQueue.Dequeue();
                        byte ch = fe.HostCamera;
                        // Arrival entries whose camera is not above INVALID_CAMERA, markers among
                        // them, are dropped from the queue here.
                        if (ch > sdk.Const.INVALID_CAMERA)
                        {
                            Queue<FrameElement> fq = null;
                            if (!remains.TryGetValue(ch, out fq) || !fq.Contains(fe))
                            {
                                queues.Enqueue(fe);
                            }
                        }
                    }
                    _videoQueue = queues;
                    if (dispose)
                    {
                        foreach (var ke in remains.Values)
                        {
                            while (ke.Count > 0)
                            {
                                var fe = ke.Dequeue();
                                if (fe != null)
                                {
                                    fe.Dispose();
                                }
                            }
                        }
                    }
                    remains.Clear();
                }
            }
        }
        public void discardGoP(sdk.ChannelSet chs, bool dispose, bool locked)
        {
            _la.access<ChannelSet, bool>(true, discardGoP, chs, dispose, locked);
        }

        public sdk.FrameElement last()
        {
            // Skips any trailing Invalid or End markers and returns the newest real frame, or
            // null.
            return _videoQueue?.LastOrDefault<FrameElement>(f => !f.IsInvalid && !f.IsEnd);
        }
        public sdk.FrameElement last(bool locked=false)
        {
            return _la.access<sdk.FrameElement>(last, locked);
        }
        public sdk.FrameElement last(int channel)
        {
            sdk.FrameElement fe = null;
            FrameQueue frame_queue;
            if (_container.TryGetValue(channel, out frame_queue))
            {
                fe = frame_queue.last(true);
            }
            return fe;
        }
        public sdk.FrameElement last(int channel, bool locked)
        {
            return _la.access<int, sdk.FrameElement>(last, channel, locked);
        }

        public void print(int channel)
        {
            FrameQueue frame_queue;
            if (_container.TryGetValue(channel, out frame_queue))
            {
                // The channel queue is drained into a temporary queue while it is printed, then
                // refilled in the same order. Frames held by the arrival queue are left alone.
                FrameQueue new_queue = new FrameQueue();
                sdk.Profile.printScreen(-1, "+-------PRINT-BEGIN-{0:D02}--------------------------+", channel);
                while (frame_queue.count() > 0)
                {
                    var fe = frame_queue.pop();
                    if (fe != null)
                    {
                        sdk.Profile.printScreen(-1, fe.ToString());
                        new_queue.push(fe);
                    }
                }
                sdk.Profile.printScreen(-1, "+-------PRINT-END-------------------------------+");
                while (new_queue.count() > 0)
                {
                    frame_queue.push(new_queue.pop());
                }
            }
        }
        public void print(int channel, bool locked)
        {
            _la.access<int>(true, print, channel, locked);
        }

        protected override void onDisposingManaged(bool disposing)
        {
            cleanup();
        }

        public sdk.ChannelSet Channels
        {
            // Both properties share the same _chss field. Setting Channels casts the value to
            // ChannelStreamSet.
            get { return (sdk.ChannelSet)_chss; }
            set { _chss = (sdk.ChannelStreamSet)value; }
        }
        public sdk.ChannelStreamSet ChannelStreams
        {
            get { return _chss; }
            set { _chss = value; }
        }
    }
}
