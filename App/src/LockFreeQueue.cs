using sdk;
using System;
using System.Collections.Generic;
using System.Threading;

namespace solnevo
{
    /// <summary>
    /// Initial Non-LockFreeQueue Class
    /// </summary>
    public class LockFreeQueue_Initial : DisposableBase
    {
        /// <summary>
        /// A push queue id of NOT_AVAILABLE makes push refuse frames and set discard to true while
        /// clear runs.
        /// </summary>
        public const int NOT_AVAILABLE = -1;
        public const int PRIMARY = 0;
        public const int SECONDARY = 1;
        public const int CAPACITY = 640;

        private Queue<FrameElement> _primary;
        private Queue<FrameElement> _secondary;

        private int _pushQueueId;
        private int _primaryCount;
        private int _secondaryCount;
        private readonly object _pushLock = new object();

        public LockFreeQueue_Initial()
        {
            init();
        }

        public void init()
        {
            _pushQueueId = PRIMARY;
            _primary = new Queue<FrameElement>();
            _secondary = new Queue<FrameElement>();
            _primaryCount = 0;
            _secondaryCount = 0;
        }

        /// <summary>
        /// Order matters. Pushes are blocked first, and each counter is zeroed before its queue is
        /// emptied, so the consumer sees an empty queue before its elements are disposed.
        /// </summary>
        public void clear()
        {
            // block push(if ID is not valid)
            Interlocked.Exchange(ref _pushQueueId, NOT_AVAILABLE);

            // reset counter of the primary queue(to notify Consumer)
            Interlocked.Exchange(ref _primaryCount, 0);
            // dispose all element
            disposeElements(_primary);
            // clear primary queue
            _primary.Clear();

            // reset counter of the secondary queue(to notify Consumer)
            Interlocked.Exchange(ref _secondaryCount, 0);
            // dispose all element
            disposeElements(_secondary);
            // clear secondary queue
            _secondary.Clear();

            // allow pop and push
            Interlocked.Exchange(ref _pushQueueId, PRIMARY);
        }

        public void disposeElements(Queue<FrameElement> container)
        {
            if (container.Count > 0)
            {
                do { container.Dequeue().Dispose(); } while (container.Count > 0);
            }
        }

        private void swapPushQueue(int from, int to)
        {
            lock (_pushLock)
            {
                Interlocked.CompareExchange(ref _pushQueueId, to, from);
            }
        }

        /// <summary>
        /// The consumer always drains the queue that the producer is not pushing to. When that
        /// queue is empty or just became empty, the roles swap.
        /// </summary>
        public bool pop(out FrameElement fe)
        {
            bool popped = false;
            // If nothing is popped, fe is still a fresh placeholder element, never null, so the
            // caller must check the return value.
            fe = new FrameElement();

            // if the producer uses primary queue
            if (_pushQueueId == PRIMARY)
            {
                // and secondary queue has a thing,
                if (_secondaryCount > 0)
                {
                    // you pop from  secondary queue.
                    fe = _secondary.Dequeue();
                    // and counter of secondary queue descreases by 1
                    if (Interlocked.Add(ref _secondaryCount, -1) == PRIMARY)
                        // also if secondary queue is empty(count == 0), you change push queue id to SECONDARY.
                        swapPushQueue(PRIMARY, SECONDARY);
                    popped = true;
                }
                else
                {
                    // if secondary queue is empty(count == 0), you change push queue id to SECONDARY.
                    swapPushQueue(PRIMARY, SECONDARY);
                }
            }
            else // if the producer uses secondary queue
            {
                // and primary queue has a thing,
                if (_primaryCount > 0)
                {
                    // you pop from primary queue.
                    fe = _primary.Dequeue();
                    // and counter of primary queue descreases by 1
                    if (Interlocked.Add(ref _primaryCount, -1) == PRIMARY)
                        // also if primary queue is empty(count == 0), you change push queue id to PRIMARY.
                        swapPushQueue(SECONDARY, PRIMARY);
                    popped = true;
                }
                else
                {
                    // if primary queue is empty(count == 0), you change push queue id to PRIMARY.
                    swapPushQueue(SECONDARY, PRIMARY);
                }
            }

            return popped;
        }

        public bool push(FrameElement fe, ref bool discard)
        {
            bool pushed = false;
            discard = false;

            // The capacity of 640 limits both queues together. A full queue returns false with
            // discard left false, while a blocked queue sets discard to true.
            int queueCnt = _secondaryCount + _primaryCount;
            lock (_pushLock)
            {
                int id = _pushQueueId;
                // if QueueID is available
                if (id == PRIMARY)
                {
                    // If the size of all queues are not full
                    if (queueCnt < CAPACITY)
                    {
                        _primary.Enqueue(fe);
                        Interlocked.Add(ref _primaryCount, 1);
                        pushed = true;
                    }
                }
                else if (id == SECONDARY)
                {
                    // If the size of all queues are not full
                    if (queueCnt < CAPACITY)
                    {
                        _secondary.Enqueue(fe);
                        Interlocked.Add(ref _secondaryCount, 1);
                        pushed = true;
                    }
                }
                else
                {
                    discard = true;
                }
            }
            return pushed;
        }

        protected override void onDisposingManaged(bool disposing)
        {
            if (_primary != null)
            {
                disposeElements(_primary);
                _primary.Clear();
                _primary = null;
            }
            if (_secondary != null)
            {
                disposeElements(_secondary);
                _secondary.Clear();
                _secondary = null;
            }
        }
    }

    /// <summary>
    /// Node: element of a queue.
    /// </summary>
    public class Node<T>
        where T : class, IDisposable, new()
    {
        private Node<T> _prev;      // prev
        private T _current;         // element
        private Node<T> _next;      // next

        public Node()
        {
            _prev = null;
            _current = null;
            _next = null;
        }

        /// <summary>
        /// The new node links back to prev. Its Next stays null until the owning queue links it.
        /// </summary>
        public Node(T element, Node<T> prev)
        {
            _prev = prev;
            _current = element;
            _next = null;
        }

        public Node<T> Previous
        {
            get { return _prev; }
            set { _prev = value; }
        }

        public Node<T> Next
        {
            get { return _next; }
            set { _next = value; }
        }

        public T Current
        {
            get { return _current; }
            set { _current = value; }
        }
    }

    /// <summary>
    /// LockFreeQueue Class - Reference Source
    /// </summary>
    public class LockFreeQueue<T> : DisposableBase
        where T : class, IDisposable, new()
    {
        /// <summary>
        /// Capacity is the default limit on the element count. The constructor that takes a
        /// capacity rejects zero or a negative value.
        /// </summary>
        public struct DEFAULT { public static readonly long CAPACITY = 640; }

        private Node<T> _marked;    // head node position before an element is popped
        private Node<T> _head;      // head node
        private Node<T> _tail;      // back

        private long _capacity;     // queue capacity
        private long _count;

        public LockFreeQueue()
        {
            _capacity = DEFAULT.CAPACITY;
            _head = null;
            _tail = null;
        }

        public LockFreeQueue(long capacity)
        {
            if (capacity <= 0)
                throw new ArgumentException(string.Format("{0} Constructor Capacity Argument Invalid {1:D}", this.ToString(), capacity));

            _capacity = capacity;
            _head = null;
            _tail = null;
        }

        public bool push(T element)
        {
            return push(element, false);
        }

        /// <summary>
        /// element라는 원소를 Queue에 등록한다.
        /// push할 때마다 _count... 1씩 증가.
        /// </summary>
        /// <param name="element">큐에 넣고 싶은 원소</param>
        /// <param name="mark">true이면 새 tail 노드를 표시함</param>
        /// <returns>등록되면 true, 큐가 가득 차 있으면 false를 반환함</returns>
        public bool push(T element, bool mark)
        {
            // The capacity check and the increment are separate steps, so two concurrent pushers
            // could both pass at count capacity minus one.
            bool pushed = (_count < _capacity);
            if (pushed)
            {
                // 원소가 새로 생겼다는 것을 알림.
                Interlocked.Increment(ref _count);

                if (_head == null) // 추가할 Queue에 원소가 없다면, tail에 새로운 원소 생성.
                {
                    // 마지막 원소 == 첫번째 원소
                    _head = _tail = new Node<T>(element, null);
                }
                else
                {
                    // Swaps in the new tail first and links the old tail forward afterwards. Until
                    // that link is set, pop cannot reach the new node through Next.
                    Node<T> oldTail = Interlocked.Exchange(ref _tail, new Node<T>(element, _tail));

                    if (oldTail != null)
                        oldTail.Next = _tail;
                    else // pop took the last node back meanwhile
                        _head = _tail;
                }
                if (mark)
                    Interlocked.Exchange(ref _marked, _tail);
            }
            return pushed;
        }

        /// <summary>
        /// 원소를 queue에서 꺼낸다.(FIFO)
        /// </summary>
        /// <param name="item">Out으로 꺼낸 원소가 담긴다.</param>
        /// <returns>큐에 원소가 없을 경우에는 pop 실패 => false
        /// 큐에 원소가 있을 경우에는 pop 성공하여 큐에 있던 원소 중 처음  원소를 item에 넣어주고 true를 반환함</returns>
        public bool pop(out T item)
        {
            if (_head == null) // 원소가 없다면,
                item = null; // 원소가 없다는 것을 알림.
            else
            {
                // The last node leaves only when the tail is taken back from it too; otherwise a
                // push is between swapping the tail and linking it, and the link is awaited.
                Node<T> oldHead = _head;
                if (oldHead.Next == null && Interlocked.CompareExchange(ref _tail, null, oldHead) == oldHead)
                    Interlocked.CompareExchange(ref _head, null, oldHead);
                else
                {
                    SpinWait.SpinUntil(() => oldHead.Next != null);
                    _head = oldHead.Next;
                }

                if (oldHead == null) // CAS 연산 과정에서 추가된 원소가 없다면
                    item = null; // 원소가 없다는 것을 알림.
                else
                    item = oldHead.Current; // Queue의 첫번째 원소를 반환.
            }

            bool popped = (item != null);
            if (popped)
            {
                // The mark is replaced by an empty node only when it pointed at the new head.
                Interlocked.CompareExchange(ref _marked, new Node<T>(), _head);

                // 원소가 삭제되었다는 것을 알림.
                Interlocked.Decrement(ref _count);
            }
            return popped;
        }

        public void clear()
        {
            T item = null;
            while (pop(out item))
            {
                item.Dispose();
                item = null;
            }
        }

        /// <summary>
        /// Moves the tail back to the node before the given one and disposes the elements from
        /// that node through the previous tail. It always returns false.
        /// </summary>
        public bool cutFrom(Node<T> node)
        {
            bool f = false;
            if (node != null)
            {
                Node<T> lastnode = Interlocked.Exchange(ref _tail, node.Previous);               
                bool headCut = false;
                while (node != null)
                {
                    T item = node.Current;
                    bool last = (node == lastnode);
                    if (node == _head)
                        headCut = true;
                    node = last ? null : node.Next;
                    Interlocked.Decrement(ref _count);
                    item.Dispose();                    
                }
                if (headCut)
                    _head = _tail = null;
                else if (_tail != null)
                    _tail.Next = null;
            }
            return f;
        }

        /// <summary>
        /// 원소를 queue에서 꺼낸다.(LIFO), 큐에 원소가 없을 경우에는 false
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool popBack(out T item)
        {
            if (_tail == null) // 원소가 없다면,
                item = null; // 원소가 없다는 것을 알림.
            else
            {
                // The tail moves back through Previous, the new tail's Next link is cleared, and
                // the head is cleared when the last element is removed.
                Node<T> oldTail = Interlocked.Exchange(ref _tail, _tail.Previous);
                if (oldTail == _head)
                    _head = _tail = null;
                else if (_tail != null)
                    _tail.Next = null;

                if (oldTail == null) // CAS 연산 과정에서 추가된 원소가 없다면
                    item = null; // 원소가 없다는 것을 알림.
                else
                    item = oldTail.Current; // Queue의 마지막 원소를 반환.
            }

            bool popped = (item != null);
            if (popped)
            {
                // 원소가 삭제되었다는 것을 알림.
                Interlocked.Decrement(ref _count);
            }
            return popped;
        }        
    }
}
