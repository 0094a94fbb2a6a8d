/*
 * Fetches an object by id through a caller-supplied loader and uses a map of pending changes,
 * keyed by object id, to label it as newly created or changed.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public static class ObjectGetter
    {
        public static INObject GetObject(Guid id, Dictionary<Guid, INChange> changes, Func<Guid, INObject> getObjectFunc)
        {
            return GetObject(id, changes, getObjectFunc, out _);
        }
        
        /// <summary>
        /// An empty id gives None and null without calling the loader; otherwise the loader is
        /// always called, and kind is Created only when the id has a change whose Old is null, and
        /// Changed in every other case, including ids missing from the map.
        /// </summary>
        public static INObject GetObject(Guid id, Dictionary<Guid, INChange> changes, Func<Guid, INObject> getObjectFunc, out WorkflowFindActionKind kind)
        {
            if (id == Guid.Empty)
            {
                kind = WorkflowFindActionKind.None;
                return null;
            }
            if (changes.TryGetValue(id, out var change))
            {
                kind = change.Old == null ? WorkflowFindActionKind.Created : WorkflowFindActionKind.Changed;
            }
            else
            {
                kind = WorkflowFindActionKind.Changed;
            }
            return getObjectFunc(id);
        }
    }
}
