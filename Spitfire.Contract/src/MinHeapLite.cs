/*
 * Binary min-heap of HeapItem stored in a preallocated 1-based array. A map from item id to array
 * slot lets an item's value be changed in place. Adding an id that is already present updates that
 * item instead of inserting it twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract
{
    [Serializable]
    public class MinHeapLite
    {
        private readonly HeapItem[] _items;
        private readonly int _maxHeapSize;
        private int _lastItemIndex;
        private readonly Dictionary<int, int> _idToIndexMap = new Dictionary<int, int>();

        /// <summary>
        /// One extra slot is allocated because index 0 is unused. The default reserves 10,000,001
        /// entries up front, and adding beyond that capacity throws IndexOutOfRangeException.
        /// </summary>
        public MinHeapLite(int maxHeapSize = 10000000)
        {
            _lastItemIndex = 0;
            _maxHeapSize = maxHeapSize + 1;
            _items = new HeapItem[_maxHeapSize];
        }

        public void Add(HeapItem heapItem)
        {
            if (_idToIndexMap.ContainsKey(heapItem.Id))
            {
                DecreaseValueOfExistingItem(heapItem);
                return;
            }
            _lastItemIndex++;
            _items[_lastItemIndex] = heapItem;
            TidyBottomUp(_lastItemIndex);
        }

        /// <summary>
        /// Moves parents down into the hole until a parent is not larger than the moved item, then
        /// places the item there, updating the slot map for each item moved. For example, starting
        /// at index 5 it compares with 2, then 1. It only moves towards the root, so heap order
        /// holds afterwards when the new value is not larger than the one it replaced.
        /// </summary>
        private void TidyBottomUp(int index)
        {
            var temp = _items[index];
            for (var i = index / 2; i > 0; i /= 2)
            {
                if (_items[i].Value > temp.Value)
                {
                    _items[index] = _items[i];
                    _idToIndexMap[_items[index].Id] = index;
                }
                else
                {
                    break;
                }

                index = i;
            }

            _items[index] = temp;
            _idToIndexMap[_items[index].Id] = index;
        }

        public void DecreaseValueOfExistingItem(HeapItem heapItem)
        {
            var index = _idToIndexMap[heapItem.Id];
            _items[index] = heapItem;
            TidyBottomUp(index);
        }

        public HeapItem PopMinItem()
        {
            if (Empty())
            {
                throw new Exception("Popping from an empty Heap.");
            }

            // The root is copied before its slot is overwritten below.
            var min = new HeapItem(_items[1]);
            var temp = _items[_lastItemIndex];

            var i = 1;
            // The last item is reinserted from the root downwards, always following the smaller
            // child. j stops short of the last slot because that slot holds the item being moved.
            for (var j = i * 2; j < _lastItemIndex;)
            {
                if (j + 1 < _lastItemIndex && _items[j].Value > _items[j + 1].Value)
                {
                    j++;
                }

                if (_items[j].Value < temp.Value)
                {
                    _items[i] = _items[j];
                    _idToIndexMap[_items[i].Id] = i;
                    i = j;
                    j = j * 2;
                    continue;
                }
                break;
            }

            _items[i] = temp;
            _idToIndexMap[_items[i].Id] = i;

            _lastItemIndex--;
            // The id is removed after temp is placed, so with a single item the map ends up
            // without that id.
            _idToIndexMap.Remove(min.Id);
            return min;
        }

        public bool Empty()
        {
            return _lastItemIndex == 0;
        }

        public int Count()
        {
            return _lastItemIndex;
        }

        public void Clear()
        {
            // Old array entries are left in place and are simply overwritten by later adds.
            _lastItemIndex = 0;
            _idToIndexMap.Clear();
        }
    }
}
