/*
 * Min-priority queue over arbitrary keys, built on MinHeapLite. Each key gets an integer id, and
 * lookups are kept in both directions between keys and ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract
{
    [Serializable]
    public class MinHeapGeneric<T>
    {
        private readonly Dictionary<int, T> KeyOfId = new Dictionary<int, T>();
        private readonly Dictionary<T, int> IdOfKey = new Dictionary<T, int>();
        private int _id;
        private readonly MinHeapLite _heap = new MinHeapLite();

        public void Add(T key, double value)
        {
            int id;
            // A key that is already queued keeps its id, so MinHeapLite treats the call as a value
            // update instead of a second entry.
            if (IdOfKey.ContainsKey(key))
            {
                id = IdOfKey[key];
            }
            else
            {
                id = _id++;
                KeyOfId.Add(id, key);
                IdOfKey.Add(key, id);
            }

            _heap.Add(new HeapItem(id, value));
        }

        public void DecreaseValueOfExistingItem(T key, double value)
        {
            // Throws KeyNotFoundException if the key is not queued.
            var id = IdOfKey[key];
            _heap.DecreaseValueOfExistingItem(new HeapItem(id, value));
        }

        public KeyValuePair<T, double> PopMinItem()
        {
            var item = _heap.PopMinItem();
            var node = KeyOfId[item.Id];
            // Both mappings are dropped, so re-adding a popped key assigns it a fresh id. Ids
            // restart from 0 only in Clear.
            IdOfKey.Remove(node);
            KeyOfId.Remove(item.Id);

            return new KeyValuePair<T, double>(node, item.Value);
        }

        public bool Empty() => _heap.Empty();
        public int Count() => _heap.Count();

        public void Clear()
        {
            _heap.Clear();
            IdOfKey.Clear();
            KeyOfId.Clear();
            _id = 0;
        }
    }
}
