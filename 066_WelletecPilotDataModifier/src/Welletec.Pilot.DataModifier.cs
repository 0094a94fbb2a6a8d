/*
 * Merges a change, given as an Old and a New state of one object, into a third object that may
 * already differ from Old, as a three-way merge. ApplyTo clones the base object, and DoApplyTo
 * validates the change and then runs one Apply step per area: scalar fields, attributes, children,
 * relations, file snapshots, access records, secret info, subscribers and state. Each step
 * compares Old with New and replays only the differences onto the clone, so edits the clone
 * already carries survive where they don't collide. Forbidden or inconsistent edits raise
 * exceptions, and in the snapshot and signature code a PilotChangeException names the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using static Welletec.Pilot.Core.ImmutableExtensions;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Stateless extension methods: every merge writes only to the DObject it is handed and keeps
    /// nothing between calls.
    /// </summary>
    public static class Change
    {
        /// <summary>
        /// Rejects edits to the fields that identify the object or record its bookkeeping.
        /// CreatorId and Created are the exception: each may be set once, while Old still holds 0
        /// or default(DateTime), and that is the only case in which ApplyParams changes them. Older
        /// snapshot lists may grow but never shrink, so 2 previous snapshots in Old and 3 in New
        /// pass, while 3 and 2 throw.
        /// </summary>
        private static void ValidateChange(INChange change)
        {
            if (change == null)
                throw new ArgumentNullException("change");

            if (change.Old.Id != change.New.Id)
                throw new ArgumentException("[Id] changing is not allowed");

            if (change.Old.LastChange != change.New.LastChange)
                throw new ArgumentException("[LastChange] changing is not allowed");

            if (change.Old.CreatorId != 0 && change.Old.CreatorId != change.New.CreatorId)
                throw new ArgumentException("[CreatorId] changing is not allowed");

            if (change.Old.Created != new DateTime() && change.Old.Created != change.New.Created)
                throw new ArgumentException("[Created] changing is not allowed");

            if (change.Old.PreviousFileSnapshots.Count > change.New.PreviousFileSnapshots.Count)
                throw new ArgumentException("Old [FilesSnapshots] could not be changed");

            if (change.Old.HistoryItems.Count != change.New.HistoryItems.Count)
                throw new ArgumentException("[HistoryItems] changing is not allowed");

            if (change.Old.ModifiedBy != change.New.ModifiedBy)
                throw new ArgumentException("[ModifiedBy] changing is not allowed");

            if (change.Old.ModifiedDate != change.New.ModifiedDate)
                throw new ArgumentException("[ModifiedDate] changing is not allowed");
        }

        /// <summary>
        /// Returns a merged copy; every step writes only to the object Clone returns. Exceptions
        /// from validation or merging propagate, and the partly merged clone is then discarded.
        /// </summary>
        public static DObject ApplyTo(this INObject baseObject, INChange change)
        {
            var result = baseObject.Clone();
            DoApplyTo(result, change);
            return result;
        }

        /// <summary>
        /// Validation runs first, so a rejected change throws before any step touches result. A
        /// later step can still throw after earlier steps have written, which leaves result partly
        /// merged. ApplyAccess receives the three record lists directly, and its returned flag is
        /// ignored here.
        /// </summary>
        private static void DoApplyTo(DObject result, INChange change)
        {
            ValidateChange(change);

            ApplyParams(change, result);
            ApplyAttributes(change, result);
            ApplyChildren(change, result);
            ApplyRelations(change, result);
            ApplySnapshots(change, result);
            ApplyAccess(change.Old.Access, change.New.Access, result.Access);
            ApplySecretInfo(change, result);
            ApplySubscribers(change, result);
            ApplyStateInfo(change, result);
        }

        /// <summary>
        /// Folds a sequence of changes into one result. A change whose Old is null creates the
        /// object and supplies the base only when there is none yet. The first change with an Old
        /// triggers a single clone, and every later change merges into that same clone. Example:
        /// with a null base and changes [creation with New = A, edit from A to A2], the first sets
        /// the base to A and the second clones A and merges the edit, giving A2. With only creation
        /// changes, or none at all, the base is returned without cloning.
        /// </summary>
        public static INObject ApplyTo(this INObject baseObject, IEnumerable<INChange> changes)
        {
            DObject modifiedResult = null;
            foreach (var change in changes)
            {
                if (change.Old == null)
                {
                    // next changes will be applied to the base object and partial object / full object wont be modified 
                    baseObject = baseObject ?? change.New;
                }
                else
                {
                    // creating new modified object if any change exist
                    if (modifiedResult == null)
                    {
                        // A modification with nothing to apply it to ends the fold with null, and
                        // the remaining changes are skipped.
                        if (baseObject == null)
                            return null;

                        modifiedResult = baseObject.Clone();
                    }

                    DoApplyTo(modifiedResult, change);
                }
            }
            return modifiedResult ?? baseObject;
        }

        /// <summary>
        /// Copies each scalar field only where Old and New differ, so a value the base changed on
        /// its own survives a change that left that field alone. Context is treated as one value:
        /// any difference replaces the whole list with New's.
        /// </summary>
        private static void ApplyParams(INChange change, DObject result)
        {
            if (change.Old.TypeId != change.New.TypeId)
                result.TypeId = change.New.TypeId;

            if (change.Old.ParentId != change.New.ParentId)
                result.ParentId = change.New.ParentId;

            if (change.Old.CreatorId != change.New.CreatorId)
                result.CreatorId = change.New.CreatorId;

            if (change.Old.Created != change.New.Created)
                result.Created = change.New.Created;

            if (change.Old.ModifiedBy != change.New.ModifiedBy)
                result.ModifiedBy = change.New.ModifiedBy;

            if (change.Old.ModifiedDate != change.New.ModifiedDate)
                result.ModifiedDate = change.New.ModifiedDate;

            if (!change.Old.Context.ListEquals(change.New.Context))
            {
                result.Context.Clear();
                result.Context.AddRange(change.New.Context);
            }
        }

        /// <summary>
        /// Three-way merge per key. Example: with Old {a:1, b:2}, New {a:5, c:3} and base {a:1,
        /// b:2, d:4}, a is overwritten to 5, b is removed, c is added and d stays, giving {a:5,
        /// c:3, d:4}.
        /// </summary>
        private static void ApplyAttributes(INChange change, DObject result)
        {
            foreach (var oldAttr in change.Old.Attributes)
            {
                DValue newAttrValue;
                if (!change.New.Attributes.TryGetValue(oldAttr.Key, out newAttrValue))
                {
                    result.Attributes.Remove(oldAttr.Key);
                }
                else if (!oldAttr.Value.Equals(newAttrValue))
                {
                    // A changed value is written only if the base still has the key, so a removal
                    // the base already made is not undone.
                    if (result.Attributes.ContainsKey(oldAttr.Key))
                        result.Attributes[oldAttr.Key] = newAttrValue;
                }
            }

            // Keys that appear only in New are written unconditionally and overwrite any value the
            // base holds under the same key.
            foreach (var newAttr in change.New.Attributes)
            {
                DValue oldAttrValue;
                if (!change.Old.Attributes.TryGetValue(newAttr.Key, out oldAttrValue))
                    result.Attributes[newAttr.Key] = newAttr.Value;
            }
        }

        /// <summary>
        /// Adds the children found only in New, then removes those found only in Old; the Count
        /// checks only skip the set difference when a side is empty. An added child is skipped when
        /// the base already holds one with the same ObjectId, which keeps ids unique in result.
        /// </summary>
        private static void ApplyChildren(INChange change, DObject result)
        {
            if (change.New.Children.Count != 0)
            {
                foreach (var childToAdd in change.New.Children.FastExcept(change.Old.Children))
                {
                    if (!result.Children.FastContains(childToAdd.ObjectId))
                        result.Children.Add(childToAdd);
                }
            }

            if (change.Old.Children.Count != 0)
            {
                foreach (var childToRemove in change.Old.Children.FastExcept(change.New.Children))
                {
                    result.Children.Remove(childToRemove);
                }
            }
        }

        /// <summary>
        /// Same add-then-remove pattern as ApplyChildren, with duplicates detected by relation Id.
        /// </summary>
        private static void ApplyRelations(INChange change, DObject result)
        {
            if (change.New.Relations.Count != 0)
            {
                foreach (var relToAdd in change.New.Relations.FastExcept(change.Old.Relations))
                {
                    if (!result.Relations.HasRelationId(relToAdd.Id))
                        result.Relations.Add(relToAdd);
                }
            }

            if (change.Old.Relations.Count != 0)
            {
                foreach (var relToRemove in change.Old.Relations.FastExcept(change.New.Relations))
                {
                    result.Relations.Remove(relToRemove);
                }
            }
        }

        /// <summary>
        /// Subscribers are merged as a set: those new in New are unioned in and those dropped from
        /// Old are subtracted, and the Any guards skip an empty side.
        /// </summary>
        private static void ApplySubscribers(INChange change, DObject result)
        {
            if (change.New.Subscribers.Any())
                result.Subscribers.UnionWith(change.New.Subscribers.FastExcept(change.Old.Subscribers));

            if (change.Old.Subscribers.Any())
                result.Subscribers.ExceptWith(change.Old.Subscribers.FastExcept(change.New.Subscribers));
        }

        /// <summary>
        /// Merges one snapshot's file list in three passes keyed by Body.Id: add files found only
        /// in New, remove files found only in Old, then merge files present on both sides. Removal
        /// runs before the merge pass, so that pass only looks up files that remain. A file added
        /// in New is skipped when result already has that id.
        /// </summary>
        private static void ApplyFiles(List<DFile> oldFiles, List<DFile> newFiles, List<DFile> result, INChange change)
        {
            foreach (var newFile in newFiles)
            {
                if (!oldFiles.HasFileId(newFile.Body.Id) && !result.HasFileId(newFile.Body.Id))
                    result.Add(newFile);
            }

            foreach (var oldFile in oldFiles)
            {
                if (!newFiles.HasFileId(oldFile.Body.Id))
                {
                    // Dropping a file that carries any sign is refused. Signature requests that
                    // have no signs do not block removal.
                    if (oldFile.SignatureRequests.Any(x => x.Signs.Any()))
                        throw new PilotChangeException(change, "Modification of signed file breaks the signature");

                    // RemoveAll drops every result file with that id, duplicates included.
                    result.RemoveAll(f => f.Body.Id == oldFile.Body.Id);
                }
            }

            foreach (var oldFile in oldFiles)
            {
                var newFile = newFiles.FileWithId(oldFile.Body.Id);
                if (newFile != null)
                {
                    var resultFile = result.FileWithId(oldFile.Body.Id);
                    // resultFile is null here when the base lacks the file, and ApplyFileChanges
                    // then throws if the file changed between Old and New.
                    ApplyFileChanges(oldFile, newFile, resultFile, result, change);
                }
            }
        }

        /// <summary>
        /// Merges one file, its injected ids and its signature requests. The requests are matched
        /// by Id: ids only in New are added, ids only in Old are removed, and a request present on
        /// both sides whose fields changed is updated in place.
        /// </summary>
        private static void ApplyFileChanges(DFile oldFile, DFile newFile, DFile resultFile, List<DFile> resultAllFiles, INChange change)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (!oldFile.Equals(newFile) && resultFile == null)
                throw new PilotChangeException(change, "File doesn't exist");

            // Ids are equal for every file that reaches this point, because callers match files by
            // Body.Id, so the body is compared whole and replaced when its size, hash or dates
            // changed.
            if (!Equals(oldFile.Body, newFile.Body))
                resultFile.Body = newFile.Body;

            if (oldFile.StateId != newFile.StateId)
                resultFile.StateId = newFile.StateId;

            ApplyInjectedFiles(oldFile.InjectedFiles, newFile.InjectedFiles, resultFile);

            //Apply signature requests
            var oldSignatureRequests = oldFile.SignatureRequests.Select(x => x.Id).ToHashSet();
            // Both request lists are reduced to id sets, so added, removed and shared requests
            // fall out of plain set operations.
            var newSignatureRequests = newFile.SignatureRequests.Select(x => x.Id).ToHashSet();

            var addedSignatureRequestIds = newSignatureRequests.Except(oldSignatureRequests);
            //Add new Signature Requests
            foreach (var addedSignatureId in addedSignatureRequestIds)
            {
                var signatureRequest = newFile.SignatureRequests.SignatureRequestWithId(addedSignatureId);
                // An added request is copied in only when the base has no request with that id, so
                // the same request arriving twice is not duplicated.
                if (signatureRequest != null &&
                    resultFile.SignatureRequests.SignatureRequestWithId(signatureRequest.Id) == null)
                    resultFile.SignatureRequests.Add(signatureRequest);
            }

            var noLongerRequiredSignatureIds = oldSignatureRequests.Except(newSignatureRequests);
            //Remove Signature Requests
            foreach (var signatureId in noLongerRequiredSignatureIds)
                resultFile.SignatureRequests.RemoveAll(s => s.Id == signatureId);

            //Update Signature Requests if requested
            var intersect = oldSignatureRequests.Intersect(newSignatureRequests);
            // Shared ids whose request differs between Old and New are merged field by field.
            // CheckSignatureChange runs before any field of the result request is written, so a
            // forbidden edit leaves that request untouched.
            foreach (var id in intersect)
            {
                var oldSignatureRequest = oldFile.SignatureRequests.SignatureRequestWithId(id);
                var newSignatureRequest = newFile.SignatureRequests.SignatureRequestWithId(id);

                if (!CompareRequest(oldSignatureRequest, newSignatureRequest))
                {
                    var resultSignatureRequest = resultFile.SignatureRequests.SignatureRequestWithId(id);
                    if (resultSignatureRequest == null)
                        throw new PilotChangeException(change, "File doesn't contain specified signature request");

                    CheckSignatureChange(oldSignatureRequest, newSignatureRequest, resultSignatureRequest, change);

                    if (oldSignatureRequest.PositionId != newSignatureRequest.PositionId)
                        resultSignatureRequest.PositionId = newSignatureRequest.PositionId;

                    if (oldSignatureRequest.Role != newSignatureRequest.Role)
                        resultSignatureRequest.Role = newSignatureRequest.Role;

                    // Signs may only grow, and Enumerable.Except uses set semantics, so duplicate
                    // signs collapse. Example: with old signs [s1], new [s1, s2] and base [s1,
                    // s3], nothing was removed and newSigns is [s2], so the result becomes [s1,
                    // s3, s2]. A sign already in the base is not added again.
                    if (oldSignatureRequest.Signs.SequenceEqual(newSignatureRequest.Signs) == false)
                    {
                        var removedSigns = oldSignatureRequest.Signs.Except(newSignatureRequest.Signs);
                        if (removedSigns.Any())
                            throw new PilotChangeException(change, "Sign can not be removed");

                        var newSigns = newSignatureRequest.Signs.Except(oldSignatureRequest.Signs).ToList();
                        if (newSigns.Any(string.IsNullOrEmpty))
                            throw new PilotChangeException(change, "Sign can not be null or empty");

                        resultSignatureRequest.Signs.AddRange(newSigns.Except(resultSignatureRequest.Signs));
                    }

                    if (oldSignatureRequest.RequestedSigner != newSignatureRequest.RequestedSigner)
                        resultSignatureRequest.RequestedSigner = newSignatureRequest.RequestedSigner;

                    if (oldSignatureRequest.IsAdditional != newSignatureRequest.IsAdditional)
                        resultSignatureRequest.IsAdditional = newSignatureRequest.IsAdditional;

                    if (oldSignatureRequest.PublicKeyOid != newSignatureRequest.PublicKeyOid)
                        resultSignatureRequest.PublicKeyOid = newSignatureRequest.PublicKeyOid;

                    if (oldSignatureRequest.LastSignCadesType != newSignatureRequest.LastSignCadesType)
                        resultSignatureRequest.LastSignCadesType = newSignatureRequest.LastSignCadesType;

                    if (oldSignatureRequest.IsAdvancementRequired != newSignatureRequest.IsAdvancementRequired)
                        resultSignatureRequest.IsAdvancementRequired = newSignatureRequest.IsAdvancementRequired;
                }
            }
        }

        /// <summary>
        /// Null-safe equality: two nulls match, a single null does not, and otherwise
        /// DSignatureRequest.Equals decides.
        /// </summary>
        private static bool CompareRequest(DSignatureRequest old, DSignatureRequest @new)
        {
            if (old == null)
            {
                if (@new == null)
                    return true;
                return false;
            }

            return old.Equals(@new);
        }

        /// <summary>
        /// Same add-then-remove merge for the list of injected file ids; an id already present in
        /// result is not added twice.
        /// </summary>
        private static void ApplyInjectedFiles(List<Guid> oldIds, List<Guid> newIds, DFile result)
        {
            if (newIds.Count != 0)
            {
                foreach (var id in newIds.FastExcept(oldIds))
                {
                    if (!result.InjectedFiles.Contains(id))
                        result.InjectedFiles.Add(id);
                }
            }

            if (oldIds.Count != 0)
            {
                foreach (var id in oldIds.FastExcept(newIds))
                {
                    result.InjectedFiles.Remove(id);
                }
            }
        }

        /// <summary>
        /// Guards a signature request edit against the state already in the base. Role may never
        /// change. Once the base request has any sign, RequestedSigner and PositionId are frozen.
        /// When the edit changes the sign count, New's PositionId and RequestedSigner must equal
        /// the base's, so signs made against other request values are refused. PublicKeyOid may go
        /// once from null or empty to a value, and after that it stays fixed.
        /// </summary>
        private static void CheckSignatureChange(DSignatureRequest oldSignatureRequest, DSignatureRequest newSignatureRequest, DSignatureRequest resultSignatureRequest, INChange nChange)
        {
            if (oldSignatureRequest == null)
                throw new PilotChangeException(nChange, "oldSignatureRequest");

            if (newSignatureRequest == null)
                throw new PilotChangeException(nChange, "newSignatureRequest");

            if (resultSignatureRequest == null)
                throw new PilotChangeException(nChange, "resultSignatureRequest");

            if (oldSignatureRequest.Role != newSignatureRequest.Role)
                throw new PilotChangeException(nChange, "Signature Role can not be changed");

            if (resultSignatureRequest.Signs.Any() && (oldSignatureRequest.RequestedSigner != newSignatureRequest.RequestedSigner))
                throw new PilotChangeException(nChange, "Signature RequestedSigner can not be changed after signing");

            if (resultSignatureRequest.Signs.Any() && oldSignatureRequest.PositionId != newSignatureRequest.PositionId)
                throw new PilotChangeException(nChange, "Signature PositionId can not be changed after signing");

            if (oldSignatureRequest.Signs.Count != newSignatureRequest.Signs.Count && newSignatureRequest.PositionId != resultSignatureRequest.PositionId)
                throw new PilotChangeException(nChange, "Signature PositionId was changed");

            if (oldSignatureRequest.Signs.Count != newSignatureRequest.Signs.Count && newSignatureRequest.RequestedSigner != resultSignatureRequest.RequestedSigner)
                throw new PilotChangeException(nChange, "Signature RequestedSigner was changed");

            if (!String.IsNullOrEmpty(oldSignatureRequest.PublicKeyOid) && oldSignatureRequest.PublicKeyOid != newSignatureRequest.PublicKeyOid)
                throw new PilotChangeException(nChange, "PublicKeyOid should be set one time only");
        }

        /// <summary>
        /// Builds each side's history as its previous snapshots followed by the actual one, and
        /// skips the merge when the Old and New histories are equal. Otherwise it validates, merges
        /// into the base history and writes the result back. The actual snapshots of result, Old
        /// and New are checked first, so an inconsistent object fails even when nothing changed.
        /// </summary>
        private static void ApplySnapshots(INChange change, DObject result)
        {
            ValidateActualSnapshot(result, change);
            ValidateActualSnapshot(change.Old, change);
            ValidateActualSnapshot(change.New, change);

            var oldHistory = GetHistory(change.Old);
            var newHistory = GetHistory(change.New);

            if (oldHistory.ListEquals(newHistory))
                return;

            var baseHistory = GetHistory(result);

            ValidateSnapshotsChange(oldHistory, newHistory, baseHistory, change);

            var resultHistory = ApplyHistory(oldHistory, newHistory, baseHistory, change);
            ReplaceHistory(result, resultHistory);
        }

        /// <summary>
        /// The actual snapshot is appended last and only when not empty, so the last entry, when
        /// present, is the actual snapshot.
        /// </summary>
        private static List<DFilesSnapshot> GetHistory(INObject obj)
        {
            var result = new List<DFilesSnapshot>();
            result.AddRange(obj.PreviousFileSnapshots.CloneAll<INFilesSnapshot, DFilesSnapshot>());
            if (!obj.ActualFileSnapshot.IsEmpty())
                result.Add(obj.ActualFileSnapshot.Clone());
            return result;
        }

        /// <summary>
        /// An object with older snapshots needs a non-empty actual one; otherwise GetHistory would
        /// return a list whose last entry is a previous snapshot.
        /// </summary>
        private static void ValidateActualSnapshot(INObject obj, INChange nChange)
        {
            if (obj.PreviousFileSnapshots.Any() && obj.ActualFileSnapshot.IsEmpty())
                throw new PilotChangeException(nChange, "Actual snapshot created timestamp can not be equal to DateTime.MinValue");
        }

        /// <summary>
        /// Enforces three rules. Nothing in Old's history may be lost. When no snapshot is added,
        /// the last one may change only its files, not Created, CreatorId or Reason. New must not
        /// introduce duplicate Created timestamps, and that rule applies only when the base's
        /// timestamps are unique, so a base that already has duplicates is not blocked by them.
        /// </summary>
        private static void ValidateSnapshotsChange(List<DFilesSnapshot> oldHistory, List<DFilesSnapshot> newHistory, List<DFilesSnapshot> baseHistory, INChange change)
        {
            if (!IsFileHistoryPreserved(oldHistory, newHistory))
                throw new PilotChangeException(change, "File history should be preserved");

            if (oldHistory.Count == newHistory.Count)
            {
                var oldLast = oldHistory.FastLast();
                var newLast = newHistory.FastLast();

                if (oldLast.Created != newLast.Created)
                    throw new PilotChangeException(change, "Snapshot created timestamp can not be changed");

                if (oldLast.CreatorId != newLast.CreatorId)
                    throw new PilotChangeException(change, "Snapshot CreatorId can not be changed");

                if (oldLast.Reason != newLast.Reason)
                    throw new PilotChangeException(change, "Snapshot Reason can not be changed");
            }

            var baseTimestamps = new HashSet<DateTime>(baseHistory.Select(s => s.Created));
            var newTimestamps = new HashSet<DateTime>(newHistory.Select(s => s.Created));

            if (baseTimestamps.Count == baseHistory.Count && newTimestamps.Count != newHistory.Count)
                throw new PilotChangeException(change, "Snapshots must have unique timestamp values");
        }

        /// <summary>
        /// Every old snapshot except the last needs a match in New. The last one, the actual
        /// snapshot, is left out here, and ValidateSnapshotsChange checks its fields when the
        /// counts are equal. With an empty old history Take(-1) yields nothing, so the check
        /// passes.
        /// </summary>
        private static bool IsFileHistoryPreserved(IReadOnlyList<DFilesSnapshot> oldHistory, IReadOnlyList<DFilesSnapshot> newHistory)
        {
            if (newHistory.Count < oldHistory.Count)
                return false;

            if (IsHistoryEmpty(oldHistory))
                return true;

            foreach (var oldSnapshot in oldHistory.Take(oldHistory.Count - 1))
            {
                var matching = newHistory.FirstOrDefault(x => AreSnapshotsMatching(oldSnapshot, x));
                if (matching == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Matches on Created, CreatorId and Reason, plus the number of files whose names lack a
        /// system extension according to FileExtensionHelper. Example: a snapshot holding one
        /// document and one system-extension file matches a counterpart holding only the document,
        /// because both count 1.
        /// </summary>
        private static bool AreSnapshotsMatching(DFilesSnapshot first, DFilesSnapshot second)
        {
            if (first.Created != second.Created || first.CreatorId != second.CreatorId || first.Reason != second.Reason)
                return false;

            var firstCount = first.Files.Count(f => !FileExtensionHelper.IsFileWithSysExt(f.Name));
            var secondCount = second.Files.Count(f => !FileExtensionHelper.IsFileWithSysExt(f.Name));

            return firstCount == secondCount;
        }

        /// <summary>
        /// True only for a single snapshot with no files, no Reason, default Created and CreatorId
        /// 0.
        /// </summary>
        private static bool IsHistoryEmpty(IReadOnlyList<DFilesSnapshot> snapshots)
        {
            if (snapshots.Count != 1)
                return false;

            var snapshot = snapshots[0];
            return snapshot.Files.Count == 0 && string.IsNullOrEmpty(snapshot.Reason) && snapshot.Created == default(DateTime) && snapshot.CreatorId == 0;
        }

        /// <summary>
        /// The last history entry becomes the actual snapshot: it is copied into the existing
        /// ActualFileSnapshot after that snapshot's files are cleared. Every earlier entry becomes
        /// a previous snapshot, in list order, so the HistoryComparer sort in ApplyHistory decides
        /// which snapshot ends up actual.
        /// </summary>
        private static void ReplaceHistory(DObject obj, List<DFilesSnapshot> history)
        {
            obj.ActualFileSnapshot.Files.Clear();
            history.FastLast().AssignTo(obj.ActualFileSnapshot);

            obj.PreviousFileSnapshots.Clear();
            for (var index = 0; index < history.Count - 1; index++)
            {
                obj.PreviousFileSnapshots.Add(history[index]);
            }
        }

        /// <summary>
        /// Snapshots are identified by Created and CreatorId only, so one whose files or Reason
        /// changed still pairs with its Old counterpart.
        /// </summary>
        private static bool IsSameHistoryItem(DFilesSnapshot a, DFilesSnapshot b)
        {
            return a.Created == b.Created && a.CreatorId == b.CreatorId;
        }

        /// <summary>
        /// Starts from a copy of the base history and walks New. Unchanged snapshots are skipped,
        /// snapshots the base lacks are added, and changed snapshots the base also holds have their
        /// file lists merged with ApplyFiles. Example: with old [S1], new [S1 plus one file, S2]
        /// and base [S1], S1 gets the file, S2 is appended, and the list is then sorted.
        /// </summary>
        private static List<DFilesSnapshot> ApplyHistory(List<DFilesSnapshot> oldHistory, List<DFilesSnapshot> newHistory, List<DFilesSnapshot> baseHistory, INChange change)
        {
            var result = baseHistory.CloneAll<INFilesSnapshot, DFilesSnapshot>();

            foreach (var item in newHistory)
            {
                var oldItem = oldHistory.Find(i => IsSameHistoryItem(i, item));
                if (item.Equals(oldItem))
                    continue;

                var resultItem = result.Find(i => IsSameHistoryItem(i, item));
                if (oldItem == null)
                {
                    if (resultItem == null)
                        result.Add(item);
                }
                else
                {
                    if (resultItem == null)
                        result.Add(item);
                    else
                        ApplyFiles(oldItem.Files, item.Files, resultItem.Files, change);
                }
            }

            // HistoryComparer fixes the order, and ReplaceHistory treats the last entry as the
            // actual snapshot.
            result.Sort(new HistoryComparer());

            return result;
        }

        /// <summary>
        /// Public merge of access records that returns true when resultRecords changed. Records
        /// found only in New are validated and added, and records found only in Old are removed.
        /// Each call sits to the left of ||, so it always runs; if hasChanges came first,
        /// short-circuiting would skip every add or remove after the first one that changed
        /// something.
        /// </summary>
        public static bool ApplyAccess(IReadOnlyList<AccessRecord> oldRecords, IReadOnlyList<AccessRecord> newRecords, ICollection<AccessRecord> resultRecords)
        {
            bool hasChanges = false;

            if (newRecords.Count != 0)
            {
                foreach (var recordToAdd in newRecords.FastExcept(oldRecords))
                {
                    // A record with no inheritance source, or one granting no access, is refused.
                    // The exception stops the merge with any earlier records already added.
                    if (recordToAdd.InheritanceSource == Guid.Empty)
                        throw new PilotException("Access.InheritanceSource can not be empty");

                    if (recordToAdd.Access.AccessLevel == AccessLevel.None)
                        throw new PilotException("Access level is None");

                    hasChanges = resultRecords.AddDistinct(recordToAdd) || hasChanges;
                }
            }

            if (oldRecords.Count != 0)
            {
                foreach (var recordToRemove in oldRecords.FastExcept(newRecords))
                {
                    hasChanges = resultRecords.Remove(recordToRemove) || hasChanges;
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// Copied only when Old and New differ, so a secret info value the base changed on its own
        /// survives an unrelated change.
        /// </summary>
        private static void ApplySecretInfo(INChange change, DObject result)
        {
            if (change.Old.SecretInfo != change.New.SecretInfo)
                result.SecretInfo = change.New.SecretInfo;
        }

        /// <summary>
        /// Compared with Equals and applied through SetState on the base's existing state object.
        /// </summary>
        private static void ApplyStateInfo(INChange change, DObject result)
        {
            if (!change.Old.StateInfo.Equals(change.New.StateInfo))
                result.StateInfo.SetState(change.New.StateInfo);
        }
    }
}
