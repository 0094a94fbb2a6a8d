/*
 * Remembers the expanded state of task groups by group path and returns a shared default for any
 * path without a stored state.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    /// <summary>
    /// См. <see cref="TaskGroupingExpandedStateConverter"/>
    /// </summary>
    public class TaskGroupingsExpandedStateManager : ITaskGroupingsExpandedStateManager
    {
        private readonly System.Collections.Generic.Dictionary<string, bool> _groupExpandStates;
        /// <summary>
        /// Starts as false, so unknown paths read as not expanded until UpdateDefaultState is
        /// called.
        /// </summary>
        private bool _defaultState;

        public TaskGroupingsExpandedStateManager()
        {
            _groupExpandStates = new Dictionary<string, bool>();
        }

        public void SetGroupExpandedState(string groupPath, bool state)
        {
            // Null or empty paths are ignored and never stored.
            if (string.IsNullOrEmpty(groupPath))
            {
                return;
            }

            _groupExpandStates[groupPath] = state;
        }

        public bool GetGroupExpandedState(string groupPath)
        {
            if (_groupExpandStates.TryGetValue(groupPath, out var result))
            {
                return result;
            }

            return _defaultState;
        }

        public void UpdateDefaultState(bool newDefaultState)
        {
            // Clearing the stored states makes every group follow the new default. Example:
            // default false and "AB" set to true; after UpdateDefaultState(true), both "AB" and
            // "AC" read true.
            _defaultState = newDefaultState;

            ClearStates();
        }

        public void ClearStates()
        {
            _groupExpandStates.Clear();
        }
    }
}
