using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace System.Collections.Generic
{
    public partial class PriorityQueue<T> : ICollection<T>, IEnumerable<T>, ICollection
    {
        //
        // Summary:
        //     Enumerates the elements of a
        //     System.Collections.Generic.PriorityQueue.
        public struct Enumerator : IEnumerator<T>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Reads the queue's live array and size with no change check, so items added or
            /// removed during enumeration are not detected.
            /// </summary>
            private PriorityQueue<T> queue;

            private int index;

            private T current;

            /// <summary>
            /// Yields items in heap array order, which is not sorted order; only the first item is
            /// guaranteed to be the top.
            /// </summary>
            internal Enumerator(PriorityQueue<T> queue)
            {
                this.queue = queue;
                index = 0;
                // Current stays default(T) until the first MoveNext.
                current = default(T);
            }

            //
            // Summary:
            //     Releases the resources used by this
            //     System.Collections.Generic.PriorityQueue.Enumerator.
            public void Dispose()
            {
            }

            //
            // Summary:
            //     Advances the enumerator to the next element of the
            //     System.Collections.Generic.PriorityQueue.
            //
            // Returns:
            //     true if the enumerator was successfully advanced to the next element;
            //     false if the enumerator has passed the end of the collection.
            public bool MoveNext()
            {
                // Once past the end, MoveNext keeps returning false and Current keeps the last
                // item read.
                if (index >= queue._size)
                {
                    return false;
                }

                current = queue._items[index];
                index++;
                return true;
            }

            //
            // Summary:
            //     Gets the element at the current position of the enumerator.
            //
            // Returns:
            //     The element in the PriorityQueue at the current position of the enumerator.
            public T Current
            {
                get
                {
                    return current;
                }
            }

            //
            // Summary:
            //     Gets the element at the current position of the enumerator.
            //
            // Returns:
            //     The element in the PriorityQueue at the current position of the enumerator.
            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            //
            // Summary:
            //     Sets the enumerator to its initial position, which is before the first element
            //     in the collection.
            void IEnumerator.Reset()
            {
                index = 0;
                current = default(T);
            }
        }

        private const int _defaultCapacity = 4;

        //
        // Summary:
        //     _emptyArray is used in the ctors that only take in comparer.
        private static readonly T[] _emptyArray = new T[0];

        /// <summary>
        /// Binary min-heap stored in _items[0.._size): every item compares no smaller than its
        /// parent, so _items[0] is the smallest by _comparer. Slots from _size on hold no live
        /// items.
        /// </summary>
        private T[] _items;

        private IComparer<T> _comparer;

        private int _size;

        [NonSerialized]
        private Object _syncRoot;

        //
        // Summary:
        //     PriorityQueue Constructor - creates an empty instance of a PriorityQueue
        //
        // Parameters:
        //   comparer:
        //     Supplies an IComparer implementation to be used for comparing T items.
        //
        // Remarks:
        //     This constructor creates a PriorityQueue that is ready to have items added
        //     to it.
        public PriorityQueue(IComparer<T> comparer)
        {
            // Shares the static empty array; the first Add replaces it with a 4-slot array.
            _items = _emptyArray;
            // A null comparer falls back to Comparer<T>.Default.
            _comparer = comparer ?? Comparer<T>.Default;
        }

        //
        // Summary:
        //     PriorityQueue Constructor - creates an empty instance of
        //     a PriorityQueue with a given capacity
        //
        // Parameters:
        //   capacity:
        //     The initial capacity to set on the PriorityQueue.
        //
        //   comparer:
        //     Supplies an IComparer implementation to be used for comparing T items.
        //
        // Exceptions:
        //   T:System.ArgumentOutOfRangeException:
        //     capacity is a negative integer.
        //
        // Remarks:
        //     This constructor creates a PriorityQueue with a given capacity, that is ready
        //     to have items added to it.
        public PriorityQueue(int capacity, IComparer<T> comparer)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            _comparer = comparer ?? Comparer<T>.Default;
            if (capacity == 0)
            {
                _items = _emptyArray;
            }
            else
            {
                _items = new T[capacity];
            }
        }

        //
        // Summary:
        //     PriorityQueue Constructor - creates a PriorityQueue and populates it with the
        //     elements from the Enumerable collection ordered according to the Comparer<T>.Default
        //
        // Parameters:
        //   collection:
        //     Supplies an IEnumerable collection that is used to populate the items on the
        //     PriorityQueue.
        public PriorityQueue(IEnumerable<T> collection)
            : this(collection, Comparer<T>.Default)
        {
        }

        //
        // Summary:
        //     PriorityQueue Constructor - creates a PriorityQueue and populates it with the
        //     elements from the Enumerable collection ordered according to the supplied IComparer<T>
        //
        // Parameters:
        //   collection:
        //     Supplies an IEnumerable collection that is used to populate the items on the
        //     PriorityQueue.
        //
        //   comparer:
        //     Supplies an IComparer implementation to be used for comparing T items.
        //
        // Exceptions:
        //   T:System.ArgumentNullException:
        //     Collection is null.
        public PriorityQueue(IEnumerable<T> collection, IComparer<T> comparer)
        {
            if (collection == null)
            {
                throw new ArgumentNullException();
            }

            _comparer = comparer ?? Comparer<T>.Default;
            // Sized collections are copied in once, then each index is sifted up in order. Index i
            // only moves within the prefix [0, i], which is already a heap, so after the loop the
            // whole array is one.
            if (collection is ICollection<T> sized)
            {
                int count = sized.Count;
                if (count == 0)
                {
                    _items = _emptyArray;
                    return;
                }

                _items = new T[count];
                sized.CopyTo(_items, 0);
                _size = count;
                for (int i = 0; i < _size; i++)
                {
                    MakeHeapLastNode(i);
                }

                return;
            }

            // Other sequences are added one at a time, growing the array by doubling.
            _size = 0;
            _items = _emptyArray;
            using (IEnumerator<T> enumerator = collection.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Add(enumerator.Current);
                }
            }
        }

        //
        // Summary:
        //     Capacity is the capacity of the PriorityQueue. It indicates how many items
        //     the PriorityQueue can contain without needing to resize.
        //
        // Exceptions:
        //   T:System.ArgumentOutOfRangeException:
        //     Assigning to Capacity when value < Count.
        public int Capacity
        {
            get
            {
                return _items.Length;
            }
            set
            {
                // Shrinking below Count would drop items, so it throws.
                if (value < _size)
                {
                    throw new ArgumentOutOfRangeException();
                }

                if (value != _items.Length)
                {
                    if (value > 0)
                    {
                        T[] array = new T[value];
                        if (_size > 0)
                        {
                            Array.Copy(_items, 0, array, 0, _size);
                        }

                        _items = array;
                    }
                    else
                    {
                        // Capacity 0 reuses the shared empty array instead of allocating.
                        _items = _emptyArray;
                    }
                }
            }
        }

        //
        // Summary:
        //     Gets the number of elements contained in the System.Collections.Generic.PriorityQueue.
        //
        // Returns:
        //     The number of elements contained in the System.Collections.Generic.PriorityQueue.
        public int Count
        {
            get
            {
                return _size;
            }
        }

        //
        // Summary:
        //     Gets a value indicating whether the System.Collections.ICollection is read-only.
        //
        // Returns:
        //     true if the System.Collections.ICollection is read-only; otherwise, false.
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        //
        // Summary:
        //     Gets a value indicating whether access to the System.Collections.ICollection
        //     is synchronized (thread safe).
        //
        // Returns:
        //     true if access to the System.Collections.ICollection is synchronized (thread
        //     safe); otherwise, false.
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        //
        // Summary:
        //     Gets an object that can be used to synchronize access to the System.Collections.ICollection.
        //
        // Returns:
        //     An object that can be used to synchronize access to the System.Collections.ICollection.
        public object SyncRoot
        {
            get
            {
                if (_syncRoot == null)
                {
                    // CompareExchange keeps the first object stored, so threads racing here still
                    // all get the same lock object.
                    Interlocked.CompareExchange(ref _syncRoot, new object(), null);
                }

                return _syncRoot;
            }
        }

        //
        // Summary:
        //     Clear Method - Removes all items from the PriorityQueue
        //
        // Remarks:
        //     Removes all items from the PriorityQueue.
        public void Clear()
        {
            // Drops the array rather than clearing it, so old items are released and capacity
            // returns to 0.
            _items = _emptyArray;
            _size = 0;
        }

        //
        // Summary:
        //     Indexing operator
        //
        // Returns:
        //     The element at the given index.
        public T this[int index]
        {
            get
            {
                // The unsigned cast makes negative indexes fail the same check. Index is a heap
                // position, not a rank: only index 0 is the top item.
                if ((uint)index >= (uint)_size)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return _items[index];
            }
        }

        private void EnsureCapacity(int min)
        {
            if (_items.Length < min)
            {
                // Doubles the current length, starting at 4: 0 -> 4 -> 8 -> 16. If the doubled
                // size is still below min, min is used.
                int newCapacity = ((_items.Length != 0) ? (_items.Length * 2) : 4);
                if (newCapacity < min)
                {
                    newCapacity = min;
                }

                Capacity = newCapacity;
            }
        }

        /// <summary>
        /// Sift-up. Uses 1-based positions, where the parent of position p is p / 2; zero-based
        /// index 4 is position 5, whose parent is position 2, index 1.
        /// </summary>
        private void MakeHeapLastNode(int i)
        {
            i++;
            while (i > 1)
            {
                int parent = i / 2;
                int childIndex = i - 1;
                int parentIndex = parent - 1;
                // Stops as soon as the child is not smaller than its parent, so equal items never
                // swap.
                if (_comparer.Compare(_items[childIndex], _items[parentIndex]) >= 0)
                {
                    break;
                }

                T swap = _items[childIndex];
                _items[childIndex] = _items[parentIndex];
                _items[parentIndex] = swap;
                i = parent;
            }
        }

        /// <summary>
        /// Sift-down over the first _size items. The children of zero-based index k are 2k+1 and
        /// 2k+2, e.g. 0 -&gt; 1 and 2.
        /// </summary>
        private void MakeHeapFirstNode(int i)
        {
            i++;
            while (i <= _size)
            {
                int index = i - 1;
                int right = i * 2;
                int left = right - 1;
                int smallerChild = 0;
                T smallest = _items[index];
                if (left < _size && _comparer.Compare(_items[left], smallest) < 0)
                {
                    smallerChild = 1;
                    smallest = _items[left];
                }

                // The right child wins only if strictly smaller than both the parent and the left
                // child; smallerChild records which child to swap with (1 left, 2 right).
                if (right < _size && _comparer.Compare(_items[right], smallest) < 0)
                {
                    smallerChild = 2;
                    smallest = _items[right];
                }

                if (smallerChild == 0)
                {
                    break;
                }

                // Equals 2k+1 or 2k+2 for the chosen child.
                int childIndex = index * 2 + smallerChild;
                T swap = _items[index];
                _items[index] = _items[childIndex];
                _items[childIndex] = swap;
                // Back to a 1-based position for the loop test.
                i = childIndex + 1;
            }
        }

        //
        // Summary:
        //     Add Method -- Adds an item to the PriorityQueue. The item is placed in the correct
        //     order in the PriorityQueue.
        //
        // Parameters:
        //   item:
        //     The item to be added to the PriorityQueue
        //
        // Remarks:
        //     Adds an item to the PriorityQueue and then adjusts it's position in the priority
        //     queue so that it is stored in the correct order in the PriorityQueue.
        //
        //     If the Capacity of the PriorityQueue does not allow for the addition of the
        //     new item, then the capacity is automatically increased to accomodate the new
        //     item.
        public void Add(T item)
        {
            // Grows only when full, so the array keeps spare slots between doublings.
            if (_size == _items.Length)
            {
                EnsureCapacity(_size + 1);
            }

            _items[_size] = item;
            _size++;
            // The new item starts in the last leaf and moves up until its parent is not larger.
            MakeHeapLastNode(_size - 1);
        }

        //
        // Remarks:
        //     IsEmpty returns true if the PriorityQueue is empty
        public bool IsEmpty
        {
            get
            {
                return _size == 0;
            }
        }

        //
        // Summary:
        //     Top Method - Returns the top priority item in the PriorityQueue (Not Dequeue)
        //
        // Returns:
        //     Returns the given element in the PriorityQueue
        //
        // Exceptions:
        //   T:System.ArgumentOutOfRangeException:
        //     Is Empty
        //
        // Remarks:
        //     Top returns the highest priority item in the PriorityQueue. The item returned
        //     may be null in the case that the corresponding type being stored in the PriorityQueue
        //     is a reference type or a Nullable type.
        public T Top()
        {
            if (_size == 0)
            {
                // Throws on an empty queue; check IsEmpty first.
                throw new ArgumentOutOfRangeException();
            }

            // The smallest item per the comparer: a comparer returning negative for a against b
            // makes a come out first.
            return _items[0];
        }

        //
        // Summary:
        //     Add Method -- Enqueues an item to the PriorityQueue. The item is placed in the
        //     correct order in the PriorityQueue.
        //
        // Parameters:
        //   item:
        //     An item to put in the PriorityQueue
        public void Enqueue(T item)
        {
            Add(item);
        }

        //
        // Summary:
        //     Dequeue Method - Removes the top priority item from the PriorityQueue
        //
        // Returns:
        //     Returns the removed highest priority element.
        //
        // Exceptions:
        //   T:System.ArgumentOutOfRangeException:
        //     Empty PriorityQueue
        //
        // Remarks:
        //     Removes the highest priority element from the PriorityQueue and returns it to
        //     the caller.
        public T Dequeue()
        {
            if (_size == 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            T result = _items[0];
            // Moves the last leaf to the root and clears its old slot so the array no longer holds
            // a reference to it.
            _items[0] = _items[_size - 1];
            _items[_size - 1] = default(T);
            // Count drops before sifting so the sift-down ignores the vacated slot. With one item
            // left this empties the queue and the sift does nothing.
            _size--;
            MakeHeapFirstNode(0);
            return result;
        }

        //
        // Summary:
        //     Contains Method -- Returns whether a given item is in the PriorityQueue
        //
        // Parameters:
        //   item:
        //     Item to look for in the PriorityQueue
        //
        // Returns:
        //     A boolean indicating whether the item existed in the PriorityQueue.
        //
        // Remarks:
        //     This searches the PriorityQueue for a given item using a simple linear search (O(n)).
        public bool Contains(T item)
        {
            for (int i = 0; i < _size; i++)
            {
                // Uses Equals, null items too, not the comparer, so an item that merely compares equal
                // may not be found.
                if (EqualityComparer<T>.Default.Equals(_items[i], item))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Remove(T item)
        {
            int i = Array.IndexOf(_items, item, 0, _size);
            if (i < 0)
            {
                return false;
            }

            _size--;
            _items[i] = _items[_size];
            _items[_size] = default(T);
            if (i < _size)
            {
                MakeHeapLastNode(i);
                MakeHeapFirstNode(i);
            }
            return true;
        }

        //
        // Summary:
        //     CopyTo Method - Pass-through to the underlying array
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies in heap array order, not sorted order.
            Array.Copy(_items, 0, array, arrayIndex, _size);
        }

        //
        // Summary:
        //     CopyTo Method - Pass-through to the underlying array
        public void CopyTo(T[] array)
        {
            CopyTo(array, 0);
        }

        //
        // Summary:
        //     Copies the System.Collections.Generic.PriorityQueue`1 elements to an existing
        //     one-dimensional System.Array, starting at the specified array index.
        //
        // Parameters:
        //   array:
        //     The one-dimensional System.Array that is the destination of the elements copied
        //     from the current source System.Array. The System.Array must have zero-based
        //     indexing.
        //
        //   arrayIndex:
        //     The zero-based index in array at which copying begins.
        //
        // Exceptions:
        //   System.ArgumentNullException:
        //     array is null.
        //
        //   System.ArgumentOutOfRangeException:
        //     arrayIndex is less than 0.
        //
        //   System.ArgumentException:
        //     The number of elements in the source PriorityQueue is greater than the available
        //     space from arrayIndex to the end of the destination array.arrayIndex is be equal
        //     to or greater than the length of array.-or-The type specified for array cannot
        //     be cast automatically to the type of the destination array.
        public void CopyTo(Array array, int arrayIndex)
        {
            Array.Copy(_items, 0, array, arrayIndex, _size);
        }

        //
        // Summary:
        //     Pass-through to GetEnumerator
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        //
        // Summary:
        //     Returns an enumerator that iterates through the collection.
        //
        // Returns:
        //     An enumerator that can be used to iterate through the collection.
        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }
    }
}
