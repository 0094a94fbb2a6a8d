/*
 * Indexes metadata types and user states once, at construction, for lookup by id or name. It also
 * precomputes the set of type ids reachable below the type named root_tasks. _types must be built
 * first, because ByName and FillTaskTypes both read it. Nothing refreshes the cache after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public class TypeCache
    {
        private readonly IReadOnlyDictionary<int, INType> _types;
        private readonly HashSet<int> _taskTypes = new HashSet<int>();
        private readonly HashSet<Guid> _completionStates;
        private readonly INType _taskRootType;
        private readonly Dictionary<string, Guid> _stateNames;

        public TypeCache(INMetadata metadata)
        {
            // ToDictionary throws on duplicate type ids, as it does on duplicate state names
            // below.
            _types = metadata.Types.ToDictionary(x => x.Id);
            _completionStates = new HashSet<Guid>(metadata.UserStates.Where(x => x.IsCompletionState).Select(x => x.Id));
            // Null when no type has this name; FillTaskTypes then leaves the task set empty.
            _taskRootType = ByName("root_tasks");
            _stateNames = metadata.UserStates.ToDictionary(x => x.Name, x => x.Id);
            FillTaskTypes();
        }

        public INType ById(int id)
        {
            INType result;
            return _types.TryGetValue(id, out result) ? result : null;
        }

        public INType ByName(string name)
        {
            // Linear scan with an ordinal, case-insensitive match; the first match wins when names
            // differ only by case.
            return _types.Values.FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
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
            // Throws KeyNotFoundException for an unknown name, and matches case-sensitively,
            // unlike ByName.
            return _stateNames[name];
        }

        /// <summary>
        /// Iterative depth-first walk over child type ids; only descendants are added, not the root
        /// itself.
        /// </summary>
        private void FillTaskTypes()
        {
            if (_taskRootType == null) return;
            var stack = new Stack<int>();
            foreach (var child in _taskRootType.Children)
            {
                stack.Push(child);
            }

            while (stack.Any())
            {
                var id = stack.Pop();
                // Add returns false for ids already seen, so shared or cyclic children are
                // expanded once: root -> A -> B -> A stops at the second A.
                if (!_taskTypes.Add(id))
                {
                    continue;
                }

                var type = ById(id);
                // Child ids with no matching type are still recorded as task types, but they
                // cannot be expanded.
                if (type == null)
                {
                    continue;
                }

                foreach (var typeId in type.Children)
                {
                    stack.Push(typeId);
                }
            }
        }
    }
}
