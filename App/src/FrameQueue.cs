/*
 * Buffers FrameElements in FIFO order up to a capacity, remembering the most recent KEY frame
 * queued and the INTER_FLOAT queued after it. A discard mode, entered by discard, discardGoP or
 * the Discard setter, makes push refuse frames until an acceptable one arrives, which switches the
 * mode off. Frames removed by cleanup, clear(true) and discard(true) are disposed here, with
 * checks on the tracked references so a tracked frame is not disposed twice. Frames returned by
 * pop or discardGoP pass to the caller undisposed. Each operation has a locked overload that hands
 * the plain body to _la.access.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace solnevo
{
    public class FrameQueue : DisposableBase
    {
        /// <summary>
        /// Frame limit used by the parameterless constructor.
        /// </summary>
        public const int DEFAULT_CAPACITY = 480;

        private long _capacity;
        private Queue<FrameElement> _queue;
        /// <summary>
        /// Most recent KEY frame accepted by push; while discarding it also decides whether an
        /// INTER_FLOAT is let in.
        /// </summary>
        private FrameElement _lastKey;
        /// <summary>
        /// Most recent INTER_FLOAT accepted since the last KEY; accepting a new KEY sets it back to
        /// null.
        /// </summary>
        private FrameElement _lastX2;
        /// <summary>
        /// Discard mode flag, kept as 0 or 1 and exposed as the bool Discard property.
        /// </summary>
        private long _discard;

        public FrameQueue()
        {
            reset(DEFAULT_CAPACITY);
        }

        public FrameQueue(long capacity)
        {
            reset(capacity);
        }

        /// <summary>
        /// Starts a new empty queue, clears both tracked frames and leaves discard mode; frames in
        /// a previous queue are dropped here, not disposed.
        /// </summary>
        public void reset(long capacity)
        {
            _capacity = capacity;
            _queue = new Queue<FrameElement>();
            _lastKey = null;
            _lastX2 = null;
            _discard = 0;
        }

        public void cleanup()
        {
            if (_queue == null) return;

            FrameElement fe = null;
            if (count() > 0)
            {
                // A tracked frame still in the queue is skipped here because the loop below
                // disposes it when dequeued; only a tracked frame already gone from the queue is
                // disposed now.
                if (_lastKey != null)
                {
                    if (!_queue.Contains(_lastKey))
                        _lastKey.Dispose();
                    _lastKey = null;
                }

                if (_lastX2 != null)
                {
                    if (!_queue.Contains(_lastX2))
                        _lastX2.Dispose();
                    _lastX2 = null;
                }

                do
                {
                    fe = pop();
                    if (fe != null)
                    {
                        fe.Dispose();
                        fe = null;
                    }
                } while (count() > 0);

                // The queue is empty by now, so clear(false) disposes nothing and only resets it.
                clear(false);
            }
            // Afterwards push, peek, pop and at see a null queue and return false or null.
            _queue = null;
        }

        public void cleanup(bool lockThis)
        {
            _la.access(true, cleanup, lockThis);
        }

        public void clear(bool dispose)
        {
            // Without dispose, frames and tracked references are only dropped, and nothing here
            // disposes them.
            if (!dispose)
            {
                _queue.Clear();
                _lastKey = null;
                _lastX2 = null;
                return;
            }

            while (_queue.Count > 0)
            {
                FrameElement fe = _queue.Dequeue();
                if (fe != null)
                {
                    // Matching by Spot nulls a tracked reference when its frame is disposed here,
                    // so it is not disposed again after the loop.
                    if (_lastKey != null && _lastKey.Spot == fe.Spot)
                        _lastKey = null;

                    if (_lastX2 != null && _lastX2.Spot == fe.Spot)
                        _lastX2 = null;

                    fe.Dispose();
                }
            }

            // A tracked frame left at this point was not in the queue; _lastKey is only dropped,
            // while a remaining _lastX2 is disposed.
            if (_lastKey != null)
            {
                _lastKey = null;
            }

            if (_lastX2 != null)
            {
                _lastX2.Dispose();
                _lastX2 = null;
            }
        }

        public void clear(bool dispose, bool lockThis)
        {
            _la.access(true, clear, dispose, lockThis);
        }

        public bool push(FrameElement fe)
        {
            bool f = false;
            // Capacity is checked first: with the default 480 and 480 frames queued, the frame is
            // refused and false is returned.
            if (_queue != null && _queue.Count < _capacity)
            {
                bool push = true;
                // In discard mode only a KEY, a FIRST, or an INTER_FLOAT while a key is still
                // tracked gets in, and the first such frame ends discard mode. After discardGoP
                // kept a KEY, _lastKey is still set, so an incoming INTER_FLOAT is accepted.
                if (_discard == 1)
                {
                    push = (fe.FrameType == LiveFrameType.KEY
                        || fe.FrameType == LiveFrameType.FIRST
                        || (fe.FrameType == LiveFrameType.INTER_FLOAT && _lastKey != null));
                    if (push)
                        _discard = 0;
                }
                if (push)
                {
                    _queue.Enqueue(fe);
                    // A new KEY starts a fresh group, so the older INTER_FLOAT reference is
                    // cleared.
                    if (fe.FrameType == LiveFrameType.KEY)
                    {
                        _lastKey = fe;
                        _lastX2 = null;
                    }
                    else if (fe.FrameType == LiveFrameType.INTER_FLOAT)
                    {
                        _lastX2 = fe;
                    }
                    f = true;
                }
            }
            return f;
        }

        public bool push(FrameElement fe, bool lockThis)
        {
            return _la.access(true, push, fe, lockThis);
        }

        public FrameElement peek()
        {
            FrameElement fe = null;
            if (_queue != null && _queue.Count > 0)
                fe = _queue.Peek();
            return fe;
        }

        public FrameElement peek(bool lockThis)
        {
            return _la.access(peek, lockThis);
        }

        public FrameElement pop()
        {
            FrameElement fe = null;
            if (_queue != null && _queue.Count > 0)
                fe = _queue.Dequeue();
            return fe;
        }

        public FrameElement pop(bool locked)
        {
            return _la.access(true, pop, locked);
        }

        public FrameElement at(int idx, bool locked)
        {
            return _la.access(at, idx, locked);
        }

        public FrameElement at(int idx)
        {
            // ElementAt walks the queue from the front, so cost grows with idx, and an index past
            // the end throws ArgumentOutOfRangeException.
            return _queue?.ElementAt(idx);
        }

        public int count()
        {
            return _queue.Count;
        }

        public int count(bool locked)
        {
            return _la.access(-1, count, locked);
        }

        public int capacity()
        {
            return (int)_capacity;
        }

        public int capacity(bool locked)
        {
            return _la.access(-1, capacity, locked);
        }

        public FrameElement LastKey
        {
            get { return _lastKey; }
        }

        public FrameElement LastX2
        {
            get { return _lastX2; }
        }

        public bool Discard
        {
            get { return (_discard == 1); }
            set { _discard = (value ? 1 : 0); }
        }

        /// <summary>
        /// Unlike reset, this keeps the tracked KEY and INTER_FLOAT references, so push can accept
        /// an INTER_FLOAT afterwards while _lastKey is set.
        /// </summary>
        public void discard(bool dispose)
        {
            _discard = 1;
            if (_queue != null && _queue.Count > 0)
            {
                if (!dispose)
                {
                    _queue.Clear();
                }
                else
                {
                    do
                    {
                        FrameElement fe = _queue.Dequeue();
                        if (fe != null)
                        {
                            // Tracked frames are left undisposed because LastKey and LastX2 still
                            // return them.
                            if (fe != _lastKey && fe != _lastX2)
                            {
                                fe.Dispose();
                            }
                        }
                    } while (_queue.Count > 0);
                }
            }
        }

        public void discard(bool dispose, bool lockThis)
        {
            _la.access(true, discard, dispose, lockThis);
        }

        /// <summary>
        /// Keeps KEY and INTER_FLOAT frames in their original order and returns every other frame,
        /// undisposed, to the caller. For example, a queue of KEY, a, INTER_FLOAT, b, where a and b
        /// are other types, becomes KEY, INTER_FLOAT, and the result holds a, b.
        /// </summary>
        public Queue<FrameElement> discardGoP()
        {
            Queue<FrameElement> discarded = new Queue<FrameElement>();

            _discard = 1;
            if (_queue != null && _queue.Count > 0)
            {
                Queue<FrameElement> remained = new Queue<FrameElement>();
                while (_queue.Count > 0)
                {
                    FrameElement infos = _queue.Dequeue();
                    if (infos.FrameType == LiveFrameType.KEY || infos.FrameType == LiveFrameType.INTER_FLOAT)
                    {
                        remained.Enqueue(infos);
                    }
                    else
                    {
                        discarded.Enqueue(infos);
                    }
                }
                _queue = remained;
            }

            return discarded;
        }

        public Queue<FrameElement> discardGoP(bool locked)
        {
            return _la.access(true, discardGoP, locked);
        }

        public bool available()
        {
            return (_queue.Count < _capacity);
        }

        public bool available(bool lockThis)
        {
            return _la.access(available, lockThis);
        }

        public bool contains(FrameElement e)
        {
            // Frames match when their Spot hash codes are equal rather than by reference, so
            // distinct frames whose Spot hashes are equal count as contained.
            return _queue.Where(x => x.Spot.GetHashCode() == e.Spot.GetHashCode()).Any();
        }

        public bool contains(FrameElement e, bool locked)
        {
            return _la.access(contains, e, locked);
        }

        public FrameElement last()
        {
            if (_queue.Count <= 0)
                return null;

            // Queue has no indexed access, so Enumerable.Last walks the whole queue to reach the
            // newest frame.
            return _queue.Last();
        }

        public FrameElement last(bool locked)
        {
            return _la.access(last, locked);
        }

        protected override void onDisposingManaged(bool disposing)
        {
            // Calls the plain cleanup, not the locked overload.
            cleanup();
        }

        public override string ToString()
        {
            // A null tracked frame prints as FrameElement.Invalid.
            return string.Format("Count:{0}, Capacity:{1}, Discard:{2}, LastKey:{3}, LastX2:{4}",
                _queue.Count,
                _capacity,
                Discard,
                (_lastKey != null) ? _lastKey : FrameElement.Invalid,
                (_lastX2 != null) ? _lastX2 : FrameElement.Invalid);
        }
    }
}
