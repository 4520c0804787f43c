/*
 * Keeps a one-to-one mapping between two types as a pair of dictionaries, one for each direction,
 * so lookups work from either side. Add writes to both dictionaries, Clear empties both and the
 * copy constructor copies both, so each pair is recorded in both directions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract.Model.MTSP
{
    [System.Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class BidirectionalMapper<TFirst,TSecond>
    {
        private readonly Dictionary<TFirst, TSecond> _first2Second;
        private readonly Dictionary<TSecond, TFirst> _second2First;
        public BidirectionalMapper()
        {
            _first2Second = new Dictionary<TFirst, TSecond>();
            _second2First = new Dictionary<TSecond, TFirst>();
        }

        public bool ContainsKey(TFirst key)
        {
            return _first2Second.ContainsKey(key);
        }
        
        public bool ContainsValue(TSecond key)
        {
            return _second2First.ContainsKey(key);
        }
        /// <summary>
        /// Copies both dictionaries of the given mapper, so later Add or Clear calls on either
        /// mapper leave the other's pairs unchanged.
        /// </summary>
        public BidirectionalMapper(BidirectionalMapper<TFirst,TSecond> mapper)
        {
            _first2Second = new Dictionary<TFirst, TSecond>(mapper._first2Second);
            _second2First = new Dictionary<TSecond, TFirst>(mapper._second2First);
        }

        public int Count => _first2Second.Count;

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the key is already stored as a first value
        /// or the value is already stored as a second value. Otherwise both directions gain the
        /// pair and the result is true.
        /// </summary>
        public bool Add(TFirst key, TSecond value)
        {
            _first2Second.Add(key,value);
            _second2First.Add(value,key);
            return true;
        }

        public TSecond GetByFirst(TFirst key)
        {
            return _first2Second[key];
        }

        public TFirst GetBySecond(TSecond key)
        {
            return _second2First[key];
        }

        public void Clear()
        {
            _first2Second.Clear();
            _second2First.Clear();
        }

        public List<TFirst> GetKeys() => _first2Second.Keys.ToList();

        /// <summary>
        /// Reads the keys of the reverse dictionary, which are exactly the stored second values.
        /// </summary>
        public List<TSecond> GetValues() => _second2First.Keys.ToList();
    }
}
