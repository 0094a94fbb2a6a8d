/*
 * Keeps a read-only dictionary of entities by id that subclasses refresh step by step. Update
 * stores each received entity under its id and passes the batch to Notify. SetLastChange compares
 * a reported change number with the highest one known and asks the subclass to Load changes after
 * it. Subclasses supply the id, the change number, the loading and the notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage
{
    abstract class VersionableCollection<TId, TEntity> : IReadOnlyDictionary<TId, TEntity>
    {
        private readonly Dictionary<TId, TEntity> _entities = new Dictionary<TId, TEntity>();
        /// <summary>
        /// Highest change number already requested, so repeating the same SetLastChange does not
        /// load again.
        /// </summary>
        private long _lastRequestedChange = 0;
        protected abstract TId GetId(TEntity entity);
        protected abstract long GetLastChange(TEntity entity);
        protected abstract void Load(long lastChange);
        protected abstract void Notify(IEnumerable<TEntity> changed);

        public void Update(IReadOnlyList<TEntity> updated)
        {
            // An empty batch changes nothing and sends no notification.
            if (updated.Count == 0)
                return;
            foreach (var entity in updated)
            {
                _entities[GetId(entity)] = entity;
            }
            Notify(updated);
        }

        public void SetLastChange(long lastChange)
        {
            // Example: entities at changes 5 and 8 plus an earlier request for 10 give
            // lastKnownChange 10. A report of 12 then loads from 10 and records 12, while a report
            // of 10 loads nothing.
            var maxDictionaryChange = this.MaxOrDefault(GetLastChange);
            var lastKnownChange = Math.Max(maxDictionaryChange, _lastRequestedChange);
            if (lastKnownChange < lastChange)
            {
                Load(lastKnownChange);
                _lastRequestedChange = lastChange;
            }
        }

        IEnumerator<KeyValuePair<TId, TEntity>> IEnumerable<KeyValuePair<TId, TEntity>>.GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return _entities.GetEnumerator();
        }

        public int Count
        {
            get { return _entities.Count; }
        }

        public bool ContainsKey(TId key)
        {
            return _entities.ContainsKey(key);
        }

        public bool TryGetValue(TId key, out TEntity value)
        {
            return _entities.TryGetValue(key, out value);
        }

        public TEntity this[TId key]
        {
            get { return _entities[key]; }
        }

        public IEnumerable<TId> Keys
        {
            get { return _entities.Keys; }
        }

        public IEnumerable<TEntity> Values
        {
            get { return _entities.Values; }
        }
    }
}
