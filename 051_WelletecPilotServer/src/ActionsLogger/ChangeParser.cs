/*
 * Turns each changed object's old and new snapshots into journal entries. Parse runs six comparers
 * in a fixed order, and each one appends zero or more entries to one shared list. So for each
 * object the output runs: task status, attributes, access, secret status, trash state, relations,
 * files. Every entry is built by CreateEntry from the new snapshot. Attribute values are turned
 * into invariant-culture text by ToText before they are stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ActionsLogger
{
    /// <summary>
    /// One journal entry found in a changeset: what happened to which object, with the data that
    /// belongs to that kind of event (only the member for the entry's Type is set).
    /// </summary>
    public class ParsedChange
    {
        public EventKind Type { get; set; }
        public Guid ElementId { get; set; }
        public string ElementTitle { get; set; }
        public int ElementTypeId { get; set; }
        public DAccessChangingActionAdditional DAccessChangingActionAdditional { get; set; }
        public DTaskStatusChangingAdditional TaskStatusChangingAdditional { get; set; }
        public DAttributeChangingAdditional AttributeChangingAdditional { get; set; }
        public DSecretStatusChangingAdditional SecretStatusChangingAdditional { get; set; }
    }

    /// <summary>
    /// Compares the old and new state of each changed object and lists the user actions the
    /// journal records for it: attribute, task state, access and secret status changes, moves to
    /// and from the recycle bin, relations added or removed, and file updates. New objects
    /// (no old state) give no entry.
    /// </summary>
    public class ChangeParser
    {
        /// <summary>
        /// May be null; then no attribute is ignored and every entry's title stays null.
        /// </summary>
        private readonly ITypesCache _typesCache;

        public ChangeParser(ITypesCache typesCache)
        {
            _typesCache = typesCache;
        }

        public List<ParsedChange> Parse(IEnumerable<INChange> changes)
        {
            var result = new List<ParsedChange>();
            foreach (var change in changes)
            {
                // A change with no new state is skipped as well as one with no old state, so the
                // comparers below can read both snapshots without null checks.
                if (change.Old == null || change.New == null)
                    continue;

                // The order of these calls sets the order of the entries in the result.
                ParseAttributes(change, result);
                ParseAccess(change, result);
                ParseSecretStatus(change, result);
                ParseState(change, result);
                ParseRelations(change, result);
                ParseFiles(change, result);
            }
            return result;
        }

        private void ParseAttributes(INChange change, List<ParsedChange> result)
        {
            var oldAttributes = change.Old.Attributes;
            var newAttributes = change.New.Attributes;

            // The task state attribute is journaled as a task status change, not as an attribute
            // change.
            oldAttributes.TryGetValue(SystemTaskAttributes.STATE, out var oldState);
            newAttributes.TryGetValue(SystemTaskAttributes.STATE, out var newState);
            // The static object.Equals treats two missing values as equal. An entry is written
            // only when the new value has an integer, e.g. old 2 and new 3 gives TaskStatus 3,
            // while a removed state gives no entry.
            if (!Equals(oldState, newState) && newState?.IntValue != null)
            {
                var entry = CreateEntry(change.New, EventKind.TaskStatusChanging);
                entry.TaskStatusChangingAdditional = new DTaskStatusChangingAdditional { TaskStatus = (int)newState.IntValue.Value };
                result.Add(entry);
            }

            var changed = new List<AttributeChangeData>();
            // Union yields each name once, so an added attribute is compared against a null old
            // value and a removed one against a null new value; e.g. a newly set attribute gets
            // OldValue null.
            foreach (var name in oldAttributes.Keys.Union(newAttributes.Keys))
            {
                if (name == SystemTaskAttributes.STATE)
                    continue;
                // The ignore rule is asked per type of the new snapshot, so the same name may
                // count for one type and not for another.
                if (_typesCache != null && _typesCache.ShouldIgnoreAttribute(change.New.TypeId, name))
                    continue;

                oldAttributes.TryGetValue(name, out var oldValue);
                newAttributes.TryGetValue(name, out var newValue);
                if (Equals(oldValue, newValue))
                    continue;

                changed.Add(new AttributeChangeData { Name = name, OldValue = ToText(oldValue), NewValue = ToText(newValue) });
            }

            // All changed attributes of one object share a single entry.
            if (changed.Count == 0)
                return;

            var attributesEntry = CreateEntry(change.New, EventKind.AttributeChanging);
            attributesEntry.AttributeChangingAdditional = new DAttributeChangingAdditional { AttributesChangeData = changed.ToArray() };
            result.Add(attributesEntry);
        }

        /// <summary>
        /// Inherited records are left out: they change with the parent and are journaled there.
        /// One entry is written per record that was added, removed or changed on this object.
        /// </summary>
        private void ParseAccess(INChange change, List<ParsedChange> result)
        {
            var objectId = change.New.Id;
            var oldRecords = change.Old.Access.Where(x => !x.IsInherited(objectId)).ToList();
            var newRecords = change.New.Access.Where(x => !x.IsInherited(objectId)).ToList();

            // Records found only in the new list come first, then those found only in the old
            // list. Except also drops repeated records within a list.
            foreach (var record in newRecords.Except(oldRecords).Concat(oldRecords.Except(newRecords)))
            {
                var entry = CreateEntry(change.New, EventKind.AccessChanging);
                entry.DAccessChangingActionAdditional = new DAccessChangingActionAdditional
                {
                    OrgUnitId = record.OrgUnitId,
                    AccessLevel = record.Access.AccessLevel,
                    IsInheritable = record.Access.Inheritance != AccessInheritance.None
                };
                result.Add(entry);
            }
        }

        private void ParseSecretStatus(INChange change, List<ParsedChange> result)
        {
            var oldIsSecret = change.Old.SecretInfo.IsSecret;
            var newIsSecret = change.New.SecretInfo.IsSecret;
            if (oldIsSecret == newIsSecret)
                return;

            var entry = CreateEntry(change.New, EventKind.SecretStatusChanging);
            entry.SecretStatusChangingAdditional = new DSecretStatusChangingAdditional { NewIsSecret = newIsSecret };
            result.Add(entry);
        }

        private void ParseState(INChange change, List<ParsedChange> result)
        {
            var oldState = change.Old.StateInfo?.State;
            var newState = change.New.StateInfo?.State;
            // A missing StateInfo gives a null state, which is compared like any other value.
            if (oldState == newState)
                return;

            // Only two moves are journaled: any move into the bin gives RemovedToTrash, and bin to
            // Alive gives Restored. Leaving the bin for any other state gives nothing.
            if (newState == ObjectState.InRecycleBin)
                result.Add(CreateEntry(change.New, EventKind.RemovedToTrash));
            else if (oldState == ObjectState.InRecycleBin && newState == ObjectState.Alive)
                result.Add(CreateEntry(change.New, EventKind.Restored));
        }

        private void ParseRelations(INChange change, List<ParsedChange> result)
        {
            var oldIds = change.Old.Relations.Select(x => x.Id).ToList();
            var newIds = change.New.Relations.Select(x => x.Id).ToList();

            // Relations are compared by Id only, and each direction gives at most one entry; e.g.
            // two added and one removed give one RelationCreated and one RelationDeleted.
            if (newIds.Except(oldIds).Any())
                result.Add(CreateEntry(change.New, EventKind.RelationCreated));
            if (oldIds.Except(newIds).Any())
                result.Add(CreateEntry(change.New, EventKind.RelationDeleted));
        }

        /// <summary>
        /// A new previous snapshot means the files were saved as a new version; other changes of
        /// the actual files update the main file in place.
        /// </summary>
        private void ParseFiles(INChange change, List<ParsedChange> result)
        {
            var oldFiles = change.Old.ActualFileSnapshot?.Files ?? Array.Empty<INFile>();
            var newFiles = change.New.ActualFileSnapshot?.Files ?? Array.Empty<INFile>();
            // A missing list of previous snapshots counts as zero versions.
            var oldVersions = change.Old.PreviousFileSnapshots?.Count ?? 0;
            var newVersions = change.New.PreviousFileSnapshots?.Count ?? 0;

            // When the version count grows, only FileVersionUpdated is written, even if the file
            // list also changed. SequenceEqual depends on order, so the same files reordered count
            // as a main file update.
            if (newVersions > oldVersions)
                result.Add(CreateEntry(change.New, EventKind.FileVersionUpdated));
            else if (!oldFiles.Select(x => x.Id).SequenceEqual(newFiles.Select(x => x.Id)))
                result.Add(CreateEntry(change.New, EventKind.MainFileUpdated));
        }

        private ParsedChange CreateEntry(INObject obj, EventKind kind)
        {
            string title = null;
            // The title stays null when there is no cache or the type is not in it.
            if (_typesCache != null && _typesCache.Types.TryGetValue(obj.TypeId, out var type))
                title = obj.GetTitle(type);

            return new ParsedChange
            {
                Type = kind,
                ElementId = obj.Id,
                ElementTitle = title,
                ElementTypeId = obj.TypeId
            };
        }

        private static string ToText(DValue value)
        {
            // A null DValue and a null inner value both give null.
            var raw = value?.Value;
            switch (raw)
            {
                case null:
                    return null;
                case string text:
                    return text;
                // This case must stay above IFormattable, which DateTime also implements; "o"
                // writes the round-trip format.
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                // Numbers are written in invariant culture, e.g. 1.5 always as "1.5" and never
                // "1,5".
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                // The string case above must come first, since a string is also IEnumerable. Items
                // are joined with ", ", e.g. a list of 1 and 2 becomes "1, 2".
                case IEnumerable items:
                    return string.Join(", ", items.Cast<object>());
                default:
                    return raw.ToString();
            }
        }
    }
}
