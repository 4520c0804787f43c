// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the entity
// collections a feed holds, kept in lists in the order the entities were added.
using System;
using System.Collections;
using System.Collections.Generic;

namespace GTFS.Entities.Collections
{
    public interface IEntityCollection<T> : IEnumerable<T>
    {
        void Add(T entity);
    }

    /// <summary>A collection whose entities are told apart by an id.</summary>
    public interface IUniqueEntityCollection<T> : IEntityCollection<T>
    {
    }

    public class EntityListCollection<T> : IEntityCollection<T>
    {
        private readonly IList<T> _entities;
        // Tells whether an entity has the given id; kept as given.
        private readonly Func<T, string, bool> _hasId;

        public EntityListCollection(IList<T> entities, Func<T, string, bool> hasId)
        {
            _entities = entities;
            _hasId = hasId;
        }

        public void Add(T entity) => _entities.Add(entity);

        public IEnumerator<T> GetEnumerator() => _entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class UniqueEntityListCollection<T> : EntityListCollection<T>, IUniqueEntityCollection<T>
    {
        public UniqueEntityListCollection(IList<T> entities, Func<T, string, bool> hasId) : base(entities, hasId)
        {
        }
    }
}
