using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core.Notifications.Analyzers
{
    /// <summary>
    /// Tells an object's subscribers what a change did to it: created, moved to the recycle bin,
    /// restored, moved, frozen, unfrozen, unlocked, access, renamed or attributes edited, files
    /// changed. One notification per kind found. The person who made the change is not among the
    /// subscribers, and objects of a type the metadata lacks give none.
    /// </summary>
    public class ObjectChangeAnalyzer : INotificationOnChangeAnalyzer
    {
        private readonly IModifierBackend _backend;
        private readonly IReadOnlyDictionary<int, INType> _types;
        private readonly CachedMetadata _metadata;
        private readonly int _initiatorId;

        public ObjectChangeAnalyzer(IModifierBackend backend, int initiatorId)
        {
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
            _types = backend.GetTypes();
            _metadata = new CachedMetadata(_types.Values);
            _initiatorId = initiatorId;
        }

        public IEnumerable<DNotification> CreateNotifications(INChange change, long changesetId)
        {
            var obj = change.New ?? change.Old;
            if (obj == null || !_types.TryGetValue(obj.TypeId, out var type))
                yield break;

            var title = obj.GetTitle(type);
            // Project files and folders belong to the Pilot storage; every other object is a
            // plain object.
            var sourceKind = obj.TypeId == _metadata.ProjectFileTypeId || obj.TypeId == _metadata.ProjectFolderTypeId
                ? NotificationSourceKind.PilotStorage
                : NotificationSourceKind.Object;

            foreach (var kind in GetChangeKinds(change, type))
            {
                yield return new DNotification
                {
                    Id = Guid.NewGuid(),
                    ObjectId = obj.Id,
                    Title = title,
                    TypeId = obj.TypeId,
                    ChangesetId = changesetId,
                    ChangeKind = kind,
                    SourceKind = sourceKind,
                    // A file notification carries the time of the file version the change made.
                    VersionTime = kind == NotificationChangeKind.File && obj.ActualFileSnapshot != null
                        ? obj.ActualFileSnapshot.Created
                        : default(DateTime)
                };
            }
        }

        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(INChange change)
        {
            var obj = change.New ?? change.Old;
            if (obj == null)
                return Array.Empty<int>();

            var subscribers = await _backend.GetSubscribersAsync(obj);
            if (subscribers == null)
                return Array.Empty<int>();

            return subscribers.Where(x => x != _initiatorId).Distinct().ToList();
        }

        private static IEnumerable<NotificationChangeKind> GetChangeKinds(INChange change, INType type)
        {
            if (change.Old == null)
            {
                yield return NotificationChangeKind.Created;
                yield break;
            }

            if (change.New == null)
                yield break;

            // Moving to the recycle bin is the only thing reported for that change. Edits of an
            // object already in the recycle bin are not reported as a new deletion.
            if (change.Old.StateInfo.State != ObjectState.InRecycleBin && DChangeExtensions.HandleItemDeleted(change))
            {
                yield return NotificationChangeKind.Deleted;
                yield break;
            }

            if (DChangeExtensions.HandleItemRestored(change))
                yield return NotificationChangeKind.Restored;
            if (DChangeExtensions.HandleItemMoved(change))
                yield return NotificationChangeKind.Moved;
            if (DChangeExtensions.HandleFrozen(change))
                yield return NotificationChangeKind.Freezed;
            if (DChangeExtensions.HandleUnfrozen(change))
                yield return NotificationChangeKind.Unfreezed;
            if (change.IsUnlocked())
                yield return NotificationChangeKind.Unlocked;
            if (DChangeExtensions.HandleAccessRightsChanged(change))
                yield return NotificationChangeKind.Access;

            // A change of the shown title is a rename; other attribute edits are reported as such.
            if (change.Old.GetTitle(type) != change.New.GetTitle(type))
                yield return NotificationChangeKind.Renamed;
            else if (!AttributesEqual(change.Old.Attributes, change.New.Attributes))
                yield return NotificationChangeKind.Attribute;

            if (change.Old.ActualFileSnapshot != null && change.New.ActualFileSnapshot != null && DChangeExtensions.HandleFileChanged(change))
                yield return NotificationChangeKind.File;
        }

        private static bool AttributesEqual(IReadOnlyDictionary<string, DValue> left, IReadOnlyDictionary<string, DValue> right)
        {
            if (left.Count != right.Count)
                return false;

            foreach (var pair in left)
            {
                if (!right.TryGetValue(pair.Key, out var value) || !Equals(pair.Value, value))
                    return false;
            }

            return true;
        }
    }
}
