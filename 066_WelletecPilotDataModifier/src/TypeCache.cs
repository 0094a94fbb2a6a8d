/*
 * Builds lookup tables over metadata once and shares them. TypesCache keeps one TypeCache for each
 * metadata instance, and that TypeCache indexes types by id, completion states, state names and
 * the set of task types. The table holds each metadata key weakly, so its entry goes away with
 * that metadata object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class TypesCache
    {
        public static TypeCache GetTypeCache(INMetadata metadata)
        {
            TypeCache cache;
            // The unlocked read serves the common case. The second check under the lock stops two
            // threads from both adding, which matters because Add throws for a key that is already
            // present.
            if (TypesByMetadataCache.TryGetValue(metadata, out cache))
                return cache;

            lock (_cacheLock)
            {
                if (TypesByMetadataCache.TryGetValue(metadata, out cache))
                    return cache;

                cache = new TypeCache(metadata);
                TypesByMetadataCache.Add(metadata, cache);
                return cache;
            }
        }

        private static readonly object _cacheLock = new object();

        private static readonly ConditionalWeakTable<INMetadata, TypeCache> TypesByMetadataCache =
            new ConditionalWeakTable<INMetadata, TypeCache>();
    }

    public class TypeCache
    {
        private readonly IReadOnlyDictionary<int, INType> _types;
        private readonly HashSet<Guid> _completionStates;
        private readonly INType _taskRootType;
        private readonly Dictionary<string, Guid> _stateNames;

        private readonly HashSet<int> _taskTypes = new HashSet<int>();

        public TypeCache(INMetadata metadata)
        {
            // ToDictionary throws on a duplicate type id or a duplicate state name, so metadata
            // with either fails here.
            _types = metadata.Types.ToDictionary(x => x.Id, x => x);
            _completionStates = new HashSet<Guid>(metadata.UserStates.Where(x => x.IsCompletionState).Select(x => x.Id));
            // The task root is found by the case-insensitive name root_tasks; without it, no type
            // counts as a task type.
            _taskRootType = _types.Values.FirstOrDefault(x => x.Name.Equals("root_tasks", StringComparison.OrdinalIgnoreCase));
            _stateNames = metadata.UserStates.ToDictionary(x => x.Name, x => x.Id);
            FillTaskTypes();
        }

        /// <summary>
        /// Please, do not use this method often
        /// </summary>
        public INType ByName(string name)
        {
            return _types.Values.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public INType ById(int id)
        {
            return _types.TryGetValue(id, out var type)
                ? type
                : null;
        }

        public bool IsTaskRootContextType(int id)
        {
            return _taskTypes.Contains(id);
        }

        public bool IsCompletionState(Guid stateId)
        {
            return _completionStates.Contains(stateId);
        }

        public Guid StateIdByName(string name)
        {
            // Throws KeyNotFoundException for an unknown name; names match case-sensitively here,
            // unlike in ByName.
            return _stateNames[name]; // shouldn't be missing
        }

        /// <summary>
        /// Walks depth-first over Children, starting from the task root's children, and collects
        /// every reachable type id; the root itself is not included. Add skips ids already seen, so
        /// cycles end. An id with no type stays in the set but is not expanded further.
        /// </summary>
        private void FillTaskTypes()
        {
            if (_taskRootType == null) return;

            var stack = new Stack<int>();
            foreach (var childId in _taskRootType.Children)
            {
                stack.Push(childId);
            }

            while (stack.Any())
            {
                var typeId = stack.Pop();
                if (!_taskTypes.Add(typeId))
                {
                    continue;
                }

                var child = ById(typeId);
                if (child == null)
                {
                    continue; // shouldn't be missing
                }

                foreach (var childTypeId in child.Children)
                {
                    stack.Push(childTypeId);
                }
            }
        }
    }
}
