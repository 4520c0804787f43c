/*
 * An id paired with the priority value a heap orders by. Both default to -1, and the copy
 * constructor duplicates an existing item.
 */
using System;

namespace Spitfire.Contract
{
    [Serializable]
    public class HeapItem
    {
        public double Value { get; set; }
        public int Id { get; set; }

        public HeapItem(int id = -1, double value = -1)
        {
            Value = value;
            Id = id;
        }

        public HeapItem(HeapItem heapItem)
        {
            Value = heapItem.Value;
            Id = heapItem.Id;
        }
    }
}
