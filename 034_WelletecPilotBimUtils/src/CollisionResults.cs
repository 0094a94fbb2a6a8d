/*
 * Groups collisions by the four-Guid key of the CollisionId built from their two element ids, so
 * collisions between the same element pair share one list. Add fills these groups and records
 * model part references. Enumeration and Count flatten all groups, and the lookups return a
 * group's first collision or null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimUtils
{
    public class CollisionResults : ICollisionResults
    {
        /// <summary>
        /// A list is created on the first Add for its key and never emptied, which ById's First()
        /// relies on.
        /// </summary>
        private readonly Dictionary<(System.Guid, System.Guid, System.Guid, System.Guid), List<Collision>> _collisions =
             new Dictionary<(System.Guid, System.Guid, System.Guid, System.Guid), List<Collision>>();
        public Dictionary<System.Guid, int> ModelPartIdMap { get; set; } = new Dictionary<System.Guid, int>();

        private IEnumerable<ICollision> Enumerate()
        {
            foreach (var pairs in _collisions)
            {
                foreach (var pair in pairs.Value)
                {
                    // Yields every collision of every group, each group in the order its
                    // collisions were added.
                    yield return pair;
                }
            }
        }

        public IEnumerator<ICollision> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count
        {
            get { return _collisions.Values.Sum(x => x.Count); }
        }

        public ICollision ById(CollisionId id)
        {
            return _collisions.TryGetValue(id.Key, out var outResult) ? outResult.First() : null;
        }

        public ICollision ByIdIteratig(CollisionId id)
        {
            // With no match, FirstOrDefault yields a default pair whose Value is null. Only the
            // first node-id match is checked against the model part ids, so a later matching entry
            // is not found.
            var result = _collisions.FirstOrDefault(x => x.Key.Item2 == id.FirstId.NodeId && x.Key.Item4 == id.SecondId.NodeId);
            if (result.Value != null && result.Value.Any())
            {
                if (result.Key.Item1 == id.FirstId.ModelPartId)
                {
                    if (result.Key.Item3 == id.SecondId.ModelPartId)
                    {
                        return result.Value.First();
                    }
                }
            }

            return null;
        }

        public ICollision ByOldId(CollisionId id)
        {
            // Matches on node ids only, ignoring model part ids.
            var result = _collisions.FirstOrDefault(x => x.Key.Item2 == id.FirstId.NodeId && x.Key.Item4 == id.SecondId.NodeId).Value;
            if (result == null)
            {
                return null;
            }
            return result.FirstOrDefault();
           
        }

        public void Add(Collision collision)
        {
            var id = new CollisionId(collision.FirstElementId, collision.SecondElementId);
            if (!_collisions.TryGetValue(id.Key, out var values))
            {
                values = new List<Collision>();
                _collisions.Add(id.Key, values);
            }

            // Only the first reference other than -1 seen for a model part is stored; -1 means
            // there is none.
            if (!ModelPartIdMap.TryGetValue(collision.FirstElementId.ModelPartId, out _) && collision.FirstModelPartReference != -1)
            {
                ModelPartIdMap[collision.FirstElementId.ModelPartId] = collision.FirstModelPartReference;
            }
            if (!ModelPartIdMap.TryGetValue(collision.SecondElementId.ModelPartId, out _) && collision.SecondModelPartReference != -1)
            {
                ModelPartIdMap[collision.SecondElementId.ModelPartId] = collision.SecondModelPartReference;
            }
            values.Add(collision);
        }

        public bool IsOldVersionWithoutModelPartIds { get;  set;}

        public ICollisionResults WithIsOldVersionWithoutModelPartId(bool flag)
        {
            // The flag is only stored here; returning this allows chained calls.
            IsOldVersionWithoutModelPartIds = flag;
            return this;
        }
    }
}
