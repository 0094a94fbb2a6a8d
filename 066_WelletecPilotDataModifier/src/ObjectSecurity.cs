/*
 * Decides what a subject may do with a stored object and whether a proposed change to it may be
 * applied. It first tries fixed outcomes based on object state and subject flags (deleted, admin,
 * recycle bin). Otherwise it loads access records through the injected provider, keeps those
 * matching the subject, object type and expiry, and folds them into one AccessLevel, where denies
 * remove allow flags. DemandChangeAsync classifies a change by comparing Old and New (attributes,
 * files, state, parent, children, signatures) and requires the matching flag for each kind. When
 * the access lists themselves change, per-flag coverage comparisons limit which records a
 * non-admin may add or remove.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.DataClasses;

    public class ObjectSecurity : IObjectSecurity
    {
        /// <summary>
        /// Only source of access records; every evaluation path ends in its LoadAccessAsync.
        /// </summary>
        private readonly IAccessProvider _accessProvider;

        public ObjectSecurity(IAccessProvider accessProvider)
        {
            _accessProvider = accessProvider;
        }

        /// <summary>
        /// Predefined outcomes bypass the flag filters and the frozen mask, so an admin still gets
        /// Full on a frozen object.
        /// </summary>
        public async System.Threading.Tasks.Task<AccessLevel> CalcAccessAsync(INObject obj, IAccessSubject subject, AccessFlags flags = AccessFlags.None)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            var predefinedAccess = GetPredefinedAccess(obj, subject);
            if (predefinedAccess.HasValue)
                return predefinedAccess.Value;

            var effectiveRecords = await GetEffectiveAccessRecordsAsync(obj, subject, new Dictionary<Guid, INChange>(0));

            // Deny records are kept by both filters, so filtering can only drop allows and never
            // raises the result.
            if (flags.HasFlag(AccessFlags.InheritableOnly))
                effectiveRecords = effectiveRecords.Where(x => x.IsInheritable || x.Type == AccessType.Deny);

            if (flags.HasFlag(AccessFlags.PermanentOnly))
                effectiveRecords = effectiveRecords.Where(x => x.ValidThrough == DateTime.MaxValue || x.Type == AccessType.Deny);

            var resultAccess = SumAccessLevel(effectiveRecords);

            // A frozen object keeps at most View and Freeze; e.g. View|EditAttributes|Freeze
            // becomes View|Freeze.
            if (obj.StateInfo.State == ObjectState.Frozen)
                resultAccess &= AccessLevel.View | AccessLevel.Freeze;

            return resultAccess;
        }

        /// <summary>
        /// Create permission for a child of the given type under parent; parent must be non-null
        /// because its state is read before the null checks in GetPredefinedAccess.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DemandCreateAsync(INObject parent, int childTypeId, IAccessSubject subject)
        {
            if (parent.StateInfo.State == ObjectState.Frozen)
                return false;

            var predefinedAccess = GetPredefinedAccess(parent, subject);
            if (predefinedAccess.HasValue)
                return predefinedAccess.Value.HasFlag(AccessLevel.Create);

            // Records are matched against childTypeId, not the parent's own type, so type-scoped
            // records count only for the type being created.
            var inheritableAccessRecords = await GetAccessRecordsWithInheritableAsync(parent, new Dictionary<Guid, INChange>(0), ignoreSecretInfo:false);

            var effectiveRecords = inheritableAccessRecords.Where(x => IsEffective(x, subject, childTypeId)).Select(x => x.Access);
            var accessLevel = SumAccessLevel(effectiveRecords);
            
            return accessLevel.HasFlag(AccessLevel.Create);
        }

        /// <summary>
        /// Returns a fixed level that skips record evaluation, or null when records must decide.
        /// Order matters: a permanently deleted object yields Full even for a deleted subject, and
        /// an admin gets Full even in the recycle bin.
        /// </summary>
        private static AccessLevel? GetPredefinedAccess(INObject obj, IAccessSubject subject)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (subject == null) throw new ArgumentNullException(nameof(subject));

            if (obj.StateInfo.State == ObjectState.DeletedPermanently)
                return AccessLevel.Full;

            if (subject.IsDeleted)
                return AccessLevel.None;

            if (subject.IsAdmin)
            {
                return AccessLevel.Full;
            }

            // In the recycle bin only a subject matching the stored PositionId gets access, and
            // never Share, Freeze or Approve.
            if (obj.StateInfo.State == ObjectState.InRecycleBin)
                return subject.IsMatch(obj.StateInfo.PositionId) ? AccessLevel.View | AccessLevel.Create | AccessLevel.EditAttributes | AccessLevel.EditFiles | AccessLevel.Delete : AccessLevel.None;

            return null;
        }

        /// <summary>
        /// Returns (true, null) or (false, reason). Checks run in a fixed order and the first
        /// missing flag decides the message. obj is the currently stored object; change carries Old
        /// and New versions.
        /// </summary>
        public async System.Threading.Tasks.Task<(bool, string)> DemandChangeAsync(INObject obj, INChange change, IAccessSubject subject, IReadOnlyDictionary<Guid, INChange> allChangesById, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits)
        {
            if (change == null) throw new ArgumentNullException(nameof(change));
            if (subject == null) throw new ArgumentNullException(nameof(subject));

            // Admins pass without any classification of the change, including access-list changes.
            if (subject.IsAdmin)
            {
                return (true, null);
            }

            // Restoring from DeletedPermanently is allowed for anyone; this dereferences
            // change.New whenever Old is permanently deleted.
            if (IsRestoringPermanentlyDeletedObject(change))
            {
                return (true, null);
            }

            // With no stored object, only a change without an Old version (a creation) is
            // accepted.
            if (obj == null)
            {
                if (change.Old != null)
                {
                    return (false, "changing object not found");
                }

                return (true, null);
            }

            // Materialized once so the summed level and the later access-change checks use the
            // same filtered records.
            var effectiveAccessRecords = (await GetEffectiveAccessRecordsAsync(obj, subject, new Dictionary<Guid, INChange>(0))).ToList();

            var effectiveAccessLevel = SumAccessLevel(effectiveAccessRecords);

            if (IsEditAttributesAccessNeeded(change) && !effectiveAccessLevel.HasFlag(AccessLevel.EditAttributes))
                return (false, $"AccessLevel.EditAttributes required, Actual is {effectiveAccessLevel}");

            if (IsDeleteAccessNeeded(change) && !effectiveAccessLevel.HasFlag(AccessLevel.Delete))
                return (false, $"AccessLevel.Delete required, Actual is {effectiveAccessLevel}");

            if (IsEditFilesAccessNeeded(change) && !effectiveAccessLevel.HasFlag(AccessLevel.EditFiles))
                return (false, $"AccessLevel.EditFiles required, Actual is {effectiveAccessLevel}");

            // Runs between the EditFiles and Freeze checks, so its message wins over a missing
            // Freeze or Approve.
            var checkCreateAccessResult = await CheckCreateAccessAsync(change, obj, subject);
            if (!checkCreateAccessResult.Success)
                return (false, checkCreateAccessResult.Message);

            if (IsFreezeAccessNeeded(change) && !effectiveAccessLevel.HasFlag(AccessLevel.Freeze))
                return (false, $"AccessLevel.Freeze required, Actual is {effectiveAccessLevel}");

            if (IsApproveAccessNeeded(change) && !effectiveAccessLevel.HasFlag(AccessLevel.Approve))
                return (false, $"AccessLevel.Approve required, Actual is {effectiveAccessLevel}");

            // Reached only when every flag the change needs is present; this last step examines
            // secrecy and access-list changes.
            return await DemandAccessChangeAsync(change, subject, effectiveAccessRecords, effectiveAccessLevel, allChangesById, organizationUnits);
        }
        
        /// <summary>
        /// A null object yields an empty collection rather than an exception, which
        /// GetEffectiveAccessRecordsAsync relies on.
        /// </summary>
        public async System.Threading.Tasks.Task<IReadOnlyCollection<AccessRecord>> GetAccessRecordsWithInheritableAsync(INObject obj, IReadOnlyDictionary<Guid, INChange> changesById, bool ignoreSecretInfo = false)
        {
            if (obj == null)
                return Array.Empty<AccessRecord>();

            return await _accessProvider.LoadAccessAsync(obj, changesById, ignoreSecretInfo);
        }

        /// <summary>
        /// Deny always wins over allow regardless of record order; e.g. allows View|EditAttributes
        /// and a deny EditAttributes give View. With no records the result is None.
        /// </summary>
        internal static AccessLevel SumAccessLevel(IEnumerable<Access> accessRecords)
        {
            var allow = AccessLevel.None;
            var deny = AccessLevel.None;

            foreach (var record in accessRecords)
            {
                if (record.Type == AccessType.Allow)
                    allow |= record.AccessLevel;
                if (record.Type == AccessType.Deny)
                    deny |= record.AccessLevel;
            }

            allow &= ~deny;

            return allow;
        }
        
        /// <summary>
        /// typeId overrides the object's own type when matching type-scoped records. The result is
        /// a lazy query, so each enumeration re-evaluates expiry against the current time.
        /// </summary>
        private async System.Threading.Tasks.Task<IEnumerable<Access>> GetEffectiveAccessRecordsAsync(INObject obj, IAccessSubject subject, IReadOnlyDictionary<Guid, INChange> changesById, int? typeId = null)
        {
            var records = await GetAccessRecordsWithInheritableAsync(obj, changesById, ignoreSecretInfo: false);
            return records
                .Where(x => IsEffective(x, subject, typeId ?? obj.TypeId))
                .Select(x => x.Access);
        }

        /// <summary>
        /// Same as IsEffective but ignores the record's type scope.
        /// </summary>
        public static bool IsAccessRecordBelongsTo(AccessRecord record, IAccessSubject subject)
        {
            return subject.IsMatch(record.OrgUnitId) && !IsExpired(record.Access);
        }

        /// <summary>
        /// A record applies when its org unit matches the subject, its type scope admits typeId,
        /// and it has not expired.
        /// </summary>
        public static bool IsEffective(AccessRecord record, IAccessSubject subject, int typeId)
        {
            return subject.IsMatch(record.OrgUnitId) && FitsByType(typeId, record) && !IsExpired(record.Access);
        }

        /// <summary>
        /// Null or empty TypeIds means the record applies to every type.
        /// </summary>
        private static bool FitsByType(int typeId, AccessRecord accessRecord)
        {
            return accessRecord.Access.TypeIds == null || accessRecord.Access.TypeIds.Length == 0 ||
                   accessRecord.Access.TypeIds.Contains(typeId);
        }

        private static bool IsRestoringPermanentlyDeletedObject(INChange change)
        {
            return change.Old != null && change.Old.StateInfo.State == ObjectState.DeletedPermanently
                   && change.New.StateInfo.State != ObjectState.DeletedPermanently;
        }

        /// <summary>
        /// A record valid exactly until now is not yet expired; the comparison uses the current UTC
        /// time.
        /// </summary>
        private static bool IsExpired(Access access)
        {
            return access.ValidThrough < DateTime.UtcNow;
        }

        /// <summary>
        /// Children in New that are absent from Old count as created; each needs Create on obj for
        /// that child's type. obj here is the stored object, not change.New.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool Success, string Message)> CheckCreateAccessAsync(INChange change, INObject obj, IAccessSubject subject)
        {
            if (change.New?.Children == null)
                return (true, null);

            // Except uses DChild's default equality and also drops duplicates, so the same new
            // child is checked only once.
            var newChildren = change.New.Children.Except(change.Old?.Children ?? new List<DChild>());
            foreach (var child in newChildren)
            {
                if (!(await DemandCreateAsync(obj, child.TypeId, subject)))
                    return (false, "AccessLevel.Create required");
            }
            return (true, null);
        }

        /// <summary>
        /// Delete is needed for moving to the recycle bin or DeletedPermanently, or for moving away
        /// from a non-empty parent; a new object (Old null) never needs it.
        /// </summary>
        private static bool IsDeleteAccessNeeded(INChange change)
        {
            if (change.Old == null) return false;

            if (change.Old.StateInfo.State != change.New.StateInfo.State)
            {
                if (change.New.StateInfo.State == ObjectState.InRecycleBin ||
                    change.New.StateInfo.State == ObjectState.DeletedPermanently)
                    return true;
            }
            
            return change.Old.ParentId != Guid.Empty && change.Old.ParentId != change.New.ParentId;
        }

        /// <summary>
        /// Attribute keys whose changes never require EditAttributes; their values are compared
        /// nowhere else.
        /// </summary>
        private static readonly HashSet<string> NoEditAttributesAccessNeeded = new HashSet<string>()
        {
            "DeleteInitiatorPerson BE56ECD1-F4C5-40E2-A83C-274EAE4D02A9",
            "DeleteInitiatorPosition 35E355AC-97B3-40FC-9636-1648402040D4",
            "DeleteDate 9349ED7C-C2D7-4B8B-852A-83140F158611",
            
            "Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F"
        };

        /// <summary>
        /// A new object (Old null) always requires EditAttributes. Otherwise any added, removed or
        /// changed attribute outside the exempt set requires it.
        /// </summary>
        private static bool IsEditAttributesAccessNeeded(INChange change)
        {
            if (change.Old == null) return true;

            // Union already removes duplicate keys; every key from either side is visited once.
            var allKeys = change.Old.Attributes.Keys.Union(change.New.Attributes.Keys).Distinct();
            foreach (var key in allKeys)
            {
                if (NoEditAttributesAccessNeeded.Contains(key))
                    continue;

                // A key missing on either side counts as a change before any value comparison.
                if (!change.Old.Attributes.TryGetValue(key, out var oldValue) ||
                    !change.New.Attributes.TryGetValue(key, out var newValue) ||
                    !EqualityComparer<DValue>.Default.Equals(oldValue, newValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// EditFiles is needed when the file history differs, when the object enters or leaves a
        /// lock state, or when non-system files change.
        /// </summary>
        private static bool IsEditFilesAccessNeeded(INChange change)
        {
            if (change.Old == null) return false;

            // Order-sensitive comparison of snapshot histories, so reordering alone counts as a
            // change.
            if (!change.Old.PreviousFileSnapshots.SequenceEqual(change.New.PreviousFileSnapshots))
                return true;

            var prevState = change.Old.StateInfo.State;
            var newState = change.New.StateInfo.State;
            if (prevState != newState)
            {
                if (prevState == ObjectState.LockAccepted || prevState == ObjectState.LockRequested) return true;
                if (newState == ObjectState.LockAccepted || newState == ObjectState.LockRequested) return true;
            }

            if (IsFilesChanging(change)) return true;

            return false;
        }

        /// <summary>
        /// Null-safe on both sides: freezing or unfreezing needs Freeze, including creating an
        /// object already Frozen (Old null).
        /// </summary>
        private static bool IsFreezeAccessNeeded(INChange change)
        {
            var oldState = change.Old?.StateInfo?.State;
            var newState = change.New?.StateInfo?.State;

            return oldState != newState && (oldState == ObjectState.Frozen || newState == ObjectState.Frozen);
        }

        /// <summary>
        /// Keeps ids of ordinary files only, dropping signature, annotation and graphic-layer
        /// files, so adding those does not count as editing files.
        /// </summary>
        private static IEnumerable<Guid> GetFilesWithoutSystemFiles(INFilesSnapshot fileSnapshot)
        {
            return fileSnapshot.Files
                .Where(dFile => !dFile.IsAnyDigitalSignatureFile(fileSnapshot.Files) && !dFile.Name.IsAnnotationFile() && !dFile.Name.IsAnnotationMessageFile() && !dFile.Name.IsGraphicLayerElementFile() && !dFile.Name.IsGraphicLayerElementContentFile())
                .Select(x => x.Id);
        }

        /// <summary>
        /// Находит права из accessRecords, для которых среди compareToAccessRecords есть аналогичные или более широкие записи
        /// </summary>
        /// <param name="accessRecords">группа, среди записей которой ищем вышестоящие права</param>
        /// <param name="compareToAccessRecords">записи с которыми требуется сравнивать</param>
        /// <param name="matchAccessType">учитывать совпадение AccessType</param>
        /// <param name="checkOrgUnitId">проверять принадлежность субъекта безопасности записи субъекту сравниваемой записи</param>
        private static HashSet<AccessRecord> FindHigherRights(IEnumerable<AccessRecord> accessRecords, IReadOnlyCollection<AccessRecord> compareToAccessRecords,
            IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits, bool matchAccessType, bool checkOrgUnitId)
        {
            // The comparer decides when two single-flag candidates are the same, so repeated
            // matches from different source records collapse into one entry.
            var higherRights = new HashSet<AccessRecord>(new AccessRightsComparer());
            foreach (var record in accessRecords)
            {
                // Records without type scope yield one candidate with a null type; scoped records
                // yield one candidate per type id.
                foreach (var typeId in (record.Access.TypeIds?.Length > 0 ? record.Access.TypeIds.Cast<int?>() : null) ?? new int?[] { null })
                {
                    // Each set flag is checked separately; e.g. a record with View|Delete and
                    // TypeIds [5,7] produces four candidates.
                    foreach (var accessLevel in record.Access.AccessLevel.GetSetFlags<AccessLevel>())
                    {
                        if (compareToAccessRecords.Any(compareToRecord =>
                        {
                            if (matchAccessType && compareToRecord.Access.Type != record.Access.Type)
                                return false;

                            // With checkOrgUnitId set, the compared record counts only when
                            // OrgUnitUtils.BelongsTo accepts the candidate's unit against the
                            // compared record's unit.
                            if (checkOrgUnitId && !OrgUnitUtils.BelongsTo(record.OrgUnitId, compareToRecord.OrgUnitId, organizationUnits))
                                return false;

                            if (!compareToRecord.Access.AccessLevel.HasFlag(accessLevel))
                                return false;

                            // Яблоки с яблоками сравниваем -> совпадает InheritableAccessType
                            var isEqualInheritance = compareToRecord.Access.Inheritance == record.Access.Inheritance;
                            
                            //  если у левого = None, то у правого может быть InheritUntilSecret/InheritWholeSubtree
                            var isLowerInheritance =
                                record.Access.Inheritance == AccessInheritance.None &&
                                (compareToRecord.Access.Inheritance == AccessInheritance.InheritUntilSecret ||
                                 compareToRecord.Access.Inheritance == AccessInheritance.InheritWholeSubtree);

                            // An InheritUntilSecret record is also covered by an InheritWholeSubtree one, in
                            // addition to the equal and None cases above.
                            var isHigherInheritance = record.Access.Inheritance == AccessInheritance.InheritUntilSecret &&
                                                      compareToRecord.Access.Inheritance ==
                                                      AccessInheritance.InheritWholeSubtree;

                            // Coverage order is None, then InheritUntilSecret, then
                            // InheritWholeSubtree; a compared record must have equal or broader
                            // inheritance.
                            if (!isEqualInheritance && !isLowerInheritance && !isHigherInheritance)
                                return false;

                            // Если интересующее нас право доступно бессрочно, то нужно искать только такие
                            if (compareToRecord.Access.ValidThrough < record.Access.ValidThrough)
                                return false;

                            // An unscoped candidate is covered only by an unscoped compared
                            // record; a scoped one by an unscoped record or by one listing its
                            // type.
                            if (!typeId.HasValue && compareToRecord.Access.TypeIds?.Length > 0)
                                return false;

                            if (typeId.HasValue && compareToRecord.Access.TypeIds?.Length > 0 && !compareToRecord.Access.TypeIds.Contains(typeId.Value))
                                return false;

                            return true;
                        }))
                        {
                            // Each covered candidate is emitted as a single-flag record with at
                            // most one type id, keeping the original unit, source, owner,
                            // inheritance, type and expiry.
                            var higherRecord = new AccessRecord()
                            {
                                OrgUnitId = record.OrgUnitId,
                                InheritanceSource = record.InheritanceSource,
                                RecordOwnerPosition = record.RecordOwnerPosition,
                                Access = new Access()
                                {
                                    AccessLevel = accessLevel,
                                    Inheritance = record.Access.Inheritance,
                                    Type = record.Access.Type,
                                    TypeIds = typeId == null ? null : new int[] { typeId.Value },
                                    ValidThrough = record.Access.ValidThrough,
                                }
                            };

                            higherRights.Add(higherRecord);
                        }
                    }
                }
            }

            return higherRights;
        }

        /// <summary>
        /// Applies to records present in the new access list but not the old one. Returns early
        /// when no added record is covered by an old record of the same type and matching unit.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool canChange, string errorMessage)> CheckAddedAccessChangesAsync(
            IReadOnlyCollection<AccessRecord> oldRights,
            IReadOnlyCollection<AccessRecord> newRights,
            IReadOnlyCollection<AccessRecord> oldEffectiveRightsForUser,
            IReadOnlyCollection<AccessRecord> newEffectiveRightsForUser,
            AccessLevel effectiveAccessLevelForObject,
            INObject newObject,
            IAccessSubject subject,
            IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits,
            IReadOnlyDictionary<Guid, INChange> changesById)
        {
            var addedRights = newRights.Except(oldRights, new AccessRightsComparer()); // Находим массив действительно изменившихся доступов
            
            var higherRights = FindHigherRights(addedRights, oldRights, organizationUnits, matchAccessType:true, checkOrgUnitId:true); // Среди неизменившихся доступов находим доступы аналогичные или вышестоящие

            if (!higherRights.Any())
                return (canChange: true, errorMessage:null);

            
            foreach (var right in higherRights)
            {
                // Non-admins may not add Deny or InheritWholeSubtree records among those covered.
                if (!CheckAdminOnlyAccess(right.Access, subject))
                {
                    return (canChange:false, $"Administrator rights required to add Deny or InheritWholeSubtree records");
                }
            }

            // Each call returns a new set, so UnionWith below mutates only the first result; a
            // covered right matched by the subject's own effective records in either state rejects
            // the change.
            var unassignableRights1 = FindHigherRights(higherRights, newEffectiveRightsForUser, organizationUnits, matchAccessType:true, checkOrgUnitId:false); //  Среди аналогичных или выссуих доступов находим оные у пользователя
            var unassignableRights2 = FindHigherRights(higherRights, oldEffectiveRightsForUser, organizationUnits, matchAccessType:true, checkOrgUnitId:false); //  Среди аналогичных или выссуих доступов находим оные у пользователя
            var unassignableRights = unassignableRights1;
            unassignableRights.UnionWith(unassignableRights2);
            
            if (unassignableRights.Any())
            {
                var firstUnassignableRight = unassignableRights.First();
                return (canChange: false, $"Can't lift rights {firstUnassignableRight.Access.AccessLevel} for orgUnitId {firstUnassignableRight.OrgUnitId}, user rights are lower");
            }

            // Access is recomputed on the new object version with all pending changes, so the
            // subject must hold Share both before and after the change.
            var newUserRightsForObject = await GetEffectiveAccessRecordsAsync(newObject, subject, changesById);
            var newUserAccessLevelForObject = SumAccessLevel(newUserRightsForObject);
            if (!effectiveAccessLevelForObject.HasFlag(AccessLevel.Share) ||
                !newUserAccessLevelForObject.HasFlag(AccessLevel.Share))
            {
                return (canChange: false,
                    $"AccessLevel.Share required, Current rights: {effectiveAccessLevelForObject}, Old rights: {newUserAccessLevelForObject}");
            }

            return (canChange: true, errorMessage:null);
        }

        /// <summary>
        /// Mirror of the added-records check for records dropped from the old list, judged against
        /// what remains in the new list. Returns false with message set on the first violation.
        /// </summary>
        private static bool CheckRemovedAccessChanges(IEnumerable<AccessRecord> oldRights,
            IReadOnlyCollection<AccessRecord> newRights, 
            IReadOnlyCollection<AccessRecord> oldEffectiveRightsForUser,
            IReadOnlyCollection<AccessRecord> newEffectiveRightsForUser,
            IAccessSubject subject,
            IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits,
            Guid objectId,
            out string message)
        {
            message = null;
            var removedRights = oldRights.Except(newRights, new AccessRightsComparer()); // Находим массив действительно изменившихся доступов

            var higherRights = FindHigherRights(removedRights, newRights, organizationUnits, true, true); // Среди неизменившихся доступов находим доступы аналогичные или вышестоящие

            foreach (var right in higherRights)
            {
                if (!CheckAdminOnlyAccess(right.Access, subject))
                {
                    message = $"Administrator rights required to delete Deny or InheritWholeSubtree records";
                    return false;
                }
                // A directly assigned record with a non-zero owner position can be removed only by
                // a subject matching that position; records for which IsInherited(objectId) is
                // true skip this rule.
                if (!right.IsInherited(objectId) && right.RecordOwnerPosition != 0 && !subject.IsMatch(right.RecordOwnerPosition))
                {
                    message = $"RecordOwnerPosition mismatch";
                    return false;
                }
            }

            // Same subject-coverage test as for added records, over both the old and new rights
            // the subject holds.
            var unavailableRightsToChanger1 = FindHigherRights(higherRights, oldEffectiveRightsForUser, organizationUnits, true, false); //  Среди аналогичных или выссуих доступов находим оные у пользователя
            var unavailableRightsToChanger2 = FindHigherRights(higherRights, newEffectiveRightsForUser, organizationUnits, true, false); //  Среди аналогичных или выссуих доступов находим оные у пользователя
            var unavailableRightsToChanger = unavailableRightsToChanger1;
            unavailableRightsToChanger.UnionWith(unavailableRightsToChanger2);

            if (unavailableRightsToChanger.Any())
            {
                var firstUnavailableRightToChanger = unavailableRightsToChanger.First();
                message = $"Can't delete rights {firstUnavailableRightToChanger.Access.AccessLevel} for orgUnitId {firstUnavailableRightToChanger.OrgUnitId}, user rights are lower";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks secrecy transitions, then compares the fully loaded old and new access lists.
        /// Called only after all operation flags passed.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool canChange, string errorMessage)> DemandAccessChangeAsync(INChange change, IAccessSubject subject, IReadOnlyCollection<Access> effectiveAccessRecords, AccessLevel effectiveAccessLevel, IReadOnlyDictionary<Guid, INChange> allChangesById, IReadOnlyDictionary<int, INOrganisationUnit> organizationUnits)
        {
            if (change.New == null)
                throw new InvalidOperationException();

            // A missing Old version is treated as public for the secrecy checks, but such a change
            // then throws below.
            var oldSecretInfo = change.Old?.SecretInfo ?? SecretInfo.Public;
            var newSecretInfo = change.New.SecretInfo;

            if (!oldSecretInfo.IsSecret && oldSecretInfo != newSecretInfo) // стал секретным
            {
                var effectiveForeverRecords = effectiveAccessRecords.Where(x => x.IsInheritable && x.IsValidForever());
                var effectiveForeverAccessLevel = SumAccessLevel(effectiveForeverRecords);
                // HasFlag with the combined value requires all six flags at once from inheritable,
                // never-expiring records.
                if (!effectiveForeverAccessLevel.HasFlag(AccessLevel.View | AccessLevel.Create | AccessLevel.EditAttributes | AccessLevel.EditFiles | AccessLevel.Delete | AccessLevel.Approve))
                {
                    return (canChange: false, $"ViewEditApprove inheritable access is required to make object secret");
                }
            }

            if (oldSecretInfo.IsSecret && oldSecretInfo != newSecretInfo) // стал несекретным
            {
                // Unsetting secrecy is limited to the subject that set it, unless no setter is
                // recorded or New names a different setter.
                if (oldSecretInfo.SecretChangedBy != 0 && oldSecretInfo.SecretChangedBy != newSecretInfo.SecretChangedBy && !subject.IsMatch(oldSecretInfo.SecretChangedBy))
                {
                    return (canChange: false, $"SecretChangedBy mismatch");
                }
            }

            if (change.Old == null)
                throw new ArgumentNullException(nameof(change.Old));

            // Same parent and an identical direct access list mean inherited and direct access
            // cannot differ, so the list comparison is skipped.
            if (change.Old.ParentId == change.New.ParentId && change.Old.Access.SequenceEqual(change.New.Access))
            {
                return (canChange: true, errorMessage:null);
            }

            var isSecretChanged = oldSecretInfo.IsSecret != newSecretInfo.IsSecret;

            // Old access is loaded without pending changes and new access with all of them; secret
            // info is ignored on both sides when secrecy flips, so the lists stay comparable.
            var oldAccess = await _accessProvider.LoadAccessAsync(change.Old, new Dictionary<Guid, INChange>(0), isSecretChanged);
            var newAccess = await _accessProvider.LoadAccessAsync(change.New, allChangesById, isSecretChanged);

            if (!oldAccess.SequenceEqual(newAccess))
            {
                // Expired records are dropped before comparison, so adding or removing an expired
                // record never needs rights.
                var oldRights = oldAccess.Where(x => !IsExpired(x.Access)).ToList();
                var newRights = newAccess.Where(x => !IsExpired(x.Access)).ToList();

                var oldAllowRights = oldRights.Where(x => x.Access.Type == AccessType.Allow);
                var newAllowRights = newRights.Where(x => x.Access.Type == AccessType.Allow);

                var oldDenyRights = oldRights.Where(x => x.Access.Type == AccessType.Deny).ToList();
                var newDenyRights = newRights.Where(x => x.Access.Type == AccessType.Deny).ToList();

                // Yields per-flag allow entries for which a deny record of a matching unit has
                // equal or broader coverage; matchAccessType is false because allows are compared
                // with denies.
                var oldEffectiveRights = FindHigherRights(oldAllowRights, oldDenyRights, organizationUnits, matchAccessType:false, checkOrgUnitId:true);
                var newEffectiveRights = FindHigherRights(newAllowRights, newDenyRights, organizationUnits, matchAccessType:false, checkOrgUnitId:true);

                // Only entries whose org unit matches the subject feed the subject-coverage checks
                // of both the add and remove steps.
                var oldEffectiveRightsForUser = oldEffectiveRights.Where(x => subject.IsMatch(x.OrgUnitId)).ToList();
                var newEffectiveRightsForUser = newEffectiveRights.Where(x => subject.IsMatch(x.OrgUnitId)).ToList();
                
                // Если поменялись доступы, то необходимо проверить, не добавили ли мы доступы, выше имеющихся
                var addAccessResult = await CheckAddedAccessChangesAsync(oldRights,
                                                                         newRights,
                                                                         oldEffectiveRightsForUser,
                                                                         newEffectiveRightsForUser,
                                                                         effectiveAccessLevel,
                                                                         change.New,
                                                                         subject,
                                                                         organizationUnits,
                                                                         allChangesById);
                // The add check runs first, so its message wins when both checks would fail.
                if (!addAccessResult.canChange)
                    return (canChange: false, errorMessage: addAccessResult.errorMessage);

                // Если поменялись доступы, то необходимо проверить, не удалили ли мы доступы, выше имеющихся
                var removeAccessResult = CheckRemovedAccessChanges(oldRights, 
                                                                   newRights, 
                                                                   oldEffectiveRightsForUser,
                                                                   newEffectiveRightsForUser, 
                                                                   subject, 
                                                                   organizationUnits,
                                                                   change.New.Id,
                                                                   out var errorMessage);
                if (!removeAccessResult)
                    return (canChange: false, errorMessage: errorMessage);
            }
            
            return (canChange: true, errorMessage: null);
        }

        /// <summary>
        /// Non-admins may not handle InheritWholeSubtree or Deny records; every other record
        /// passes.
        /// </summary>
        private static bool CheckAdminOnlyAccess(Access access, IAccessSubject subject)
        {
            if (subject.IsAdmin)
                return true;
            
            if (access.Inheritance == AccessInheritance.InheritWholeSubtree)
                return false;
            
            if (access.Type == AccessType.Deny)
                return false;
            
            return true;
        }

        /// <summary>
        /// True when New holds a signature file that is absent from Old's current snapshot; a new
        /// object is never signing.
        /// </summary>
        private static bool IsSigning(INChange change)
        {
            if (change.Old == null) return false;
            var fileNames = change.New.ActualFileSnapshot.Files.Where(f => f.IsAnyDigitalSignatureFile(change.New.ActualFileSnapshot.Files));

            return fileNames.Any(newSignFile => !change.Old.ActualFileSnapshot.Files.Contains(newSignFile));
        }

        private static bool IsApproveAccessNeeded(INChange change)
        {
            return IsSigning(change);
        }

        /// <summary>
        /// Signing is judged by Approve alone, so a change that adds a signature is never also
        /// counted as a file edit here.
        /// </summary>
        private static bool IsFilesChanging(INChange change)
        {
            if (IsSigning(change))
                return false;

            var oldFileIds = GetFilesWithoutSystemFiles(change.Old.ActualFileSnapshot);
            var newFileIds = GetFilesWithoutSystemFiles(change.New.ActualFileSnapshot);

            // Order-sensitive comparison of ordinary file ids; reordering the same files also
            // counts as a change.
            return !oldFileIds.SequenceEqual(newFileIds);
        }
    }
}
