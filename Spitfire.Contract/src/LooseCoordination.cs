/*
 * Spatial index that snaps coordinate pairs to a square grid whose cell size is the looseness, and
 * keeps a set of values per cell. Points and whole straight edges are added to cells. Lookups
 * gather values from the cells around a query point, so nearby positions match rather than only
 * exact ones. Every key goes through Map before it touches the dictionary, so stored keys are
 * always snapped cell corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PointMap;

namespace Spitfire.Contract
{
    public class LooseCoordination<T>
    {
        /// <summary>
        /// Cell size in coordinate units. It is also the step length when edges are sampled, and it
        /// is halved for the neighbour offsets.
        /// </summary>
        private readonly int _looseness;
        private readonly Dictionary<KeyValuePair<double, double>, HashSet<T>> _dictionary = new Dictionary<KeyValuePair<double, double>, HashSet<T>>();

        public LooseCoordination(int looseness = 500)
        {
            _looseness = looseness;
        }

        public void Add(KeyValuePair<double, double> key, HashSet<T> value)
        {
            foreach (var item in value)
            {
                Add(key, item);
            }
        }

        public void Add(KeyValuePair<double, double> key, T value)
        {
            // Adding to an existing cell puts the value into that cell's set, so duplicate values
            // collapse.
            var mapped = Map(key);
            if (_dictionary.ContainsKey(mapped))
            {
                _dictionary[mapped].Add(value);
            }
            else
            {
                var cell = new HashSet<T> { value };
                _dictionary.Add(mapped, cell);
            }
        }

        /// <summary>
        /// Samples the segment from b towards a every looseness units and adds value at each
        /// sample, then at both ends. Example with looseness 500, b at (0,0) and a at (1200,0):
        /// distance is 1200 and steps is 2, so samples fall at x 500 and 1000, followed by 1200 and
        /// 0. When a equals b, steps is 0 and only the endpoints are added.
        /// </summary>
        public void AddEdge(KeyValuePair<double, double> b, KeyValuePair<double, double> a, T value, CancellationToken cancellationToken = default)
        {
            var x1 = b.Key;
            var y1 = b.Value;

            var x2 = a.Key;
            var y2 = a.Value;

            var looseness = _looseness;
            var distance = Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
            var deltaX = (x1 - x2) * looseness / distance;
            var deltaY = (y1 - y2) * looseness / distance;
            var steps = (int)(distance / looseness);
            for (var i = 1; i <= steps; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var x = x1 - deltaX * i;
                var y = y1 - deltaY * i;
                Add(new KeyValuePair<double, double>(x, y), value);
            }

            Add(a, value);
            Add(b, value);
        }

        public bool ContainsKey(KeyValuePair<double, double> key)
        {
            // Tests the eight offset cells and also the key's own cell.
            return KeyNeighbors(key).Any(pair => _dictionary.ContainsKey(pair)) || _dictionary.ContainsKey(Map(key));
        }

        public HashSet<KeyValuePair<double, double>> KeyNeighbors(KeyValuePair<double, double> key)
        {
            // Uses integer division, so an odd looseness loses half a unit; a looseness of 500
            // gives offsets of 250.
            var halfLooseness = _looseness / 2;
            // Covers every combination of plus half, minus half or zero on each axis, except zero
            // on both. Offsets that land in the same cell collapse in the set.
            return new HashSet<KeyValuePair<double, double>>
            {
                Map(new KeyValuePair<double, double>(key.Key + halfLooseness, key.Value).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key - halfLooseness, key.Value).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key + halfLooseness, key.Value + halfLooseness).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key - halfLooseness, key.Value + halfLooseness).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key + halfLooseness, key.Value - halfLooseness).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key - halfLooseness, key.Value - halfLooseness).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key, key.Value + halfLooseness).Truncate(100)),
                Map(new KeyValuePair<double, double>(key.Key, key.Value - halfLooseness).Truncate(100)),
            };
        }

        /// <summary>
        /// Setting through the indexer adds to the cell rather than replacing its contents.
        /// </summary>
        public HashSet<T> this[KeyValuePair<double, double> key]
        {
            get { return ValueAt(key); }
            set { Add(key, value); }
        }

        /// <summary>
        /// Unlike ContainsKey, only the eight offset cells are read. With looseness 500 and x at
        /// 600, x+250 lands back in the key's own cell at 500.
        /// </summary>
        public HashSet<T> ValueAt(KeyValuePair<double, double> key)
        {
            var res = new HashSet<T>();
            foreach (var n in KeyNeighbors(key))
            {
                if (_dictionary.ContainsKey(n))
                {
                    res.UnionWith(_dictionary[Map(n)]);
                }
            }

            return res;
        }

        public KeyValuePair<double, double> Map(KeyValuePair<double, double> coord)
        {
            return new KeyValuePair<double, double>(
                Map(coord.Key),
                Map(coord.Value)).Truncate(100);
        }

        public double Map(double coord)
        {
            // The int cast truncates toward zero and the integer division does the same. So 1234.7
            // becomes 1000, -1234.7 becomes -1000, and any value strictly between -500 and 500
            // maps to 0.
            return (int)coord / _looseness * _looseness;
        }
    }
}
