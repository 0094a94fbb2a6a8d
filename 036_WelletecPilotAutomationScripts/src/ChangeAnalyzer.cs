/*
 * Compares the old and new state of one object in an INChange and sorts the differences into
 * Added, Removed and Changed lists. It covers relations, files, file snapshots, attributes,
 * signature requests and access records. All analysis runs once in the constructor, and the
 * results are exposed as read-only properties. For relations, files, attributes and access
 * records, a null result means no difference was found; file snapshots and signature requests
 * always yield a result object. A null Old means the object is new, so what New holds is reported
 * as Added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Newtonsoft.Json;

namespace Welletec.Pilot.AutomationScripts
{
    public class ChangeAnalyzer
    {
        /// <summary>
        /// change.New must be non-null, since every parser reads it. Files is parsed before
        /// IsVersionActualized because that check reads the parsed file result.
        /// </summary>
        public ChangeAnalyzer(INChange change)
        {
            Relations = ParseRelations(change);
            Files = ParseFiles(change);
            FileSnapshots = ParseFileSnapshots(change);
            Attributes = ParseAttributes(change);
            IsCreated = ParseCreated(change);
            SignatureRequests = ParseSignatureRequests(change);
            AccessRecords = ParseAccessRecords(change);
            IsVersionActualized = ParseIsVersionActualized(change, Files);
        }

        /// <summary>
        /// Each list starts empty. A non-null result can still have all three lists empty, for
        /// example when SequenceEqual fails only because the same items come in another order.
        /// </summary>
        public class ParseChangesResult<T>
        {
            public List<T> Added { get; } = new List<T>();
            public List<T> Removed { get; } = new List<T>();
            public List<T> Changed { get; } = new List<T>();          
        }

        /// <summary>
        /// Treats two signature requests as equal when they are the same reference, or when they
        /// have the same runtime type and an equal Id. Except uses it to match requests by Id
        /// rather than by full content.
        /// </summary>
        public class IdComparer : IEqualityComparer<INSignatureRequest>
        {
            public bool Equals(INSignatureRequest x, INSignatureRequest y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.Id.Equals(y.Id);
            }

            public int GetHashCode(INSignatureRequest obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        public ParseChangesResult<DRelation> Relations { get; }
        public ParseChangesResult<INFile> Files { get; }
        public ParseChangesResult<INFilesSnapshot> FileSnapshots { get; }
        public ParseChangesResult<INSignatureRequest> SignatureRequests { get; }
        public ParseChangesResult<AttributeResult> Attributes { get; }
        public ParseChangesResult<AccessRecord> AccessRecords { get; }


        public bool IsCreated { get; }
        public bool IsVersionActualized { get; }

        public class AttributeResult
        {
            public string AttributeName { get; set; }
            public DValue OldValue { get; set; }
            public DValue NewValue { get; set; }
        }

        /// <summary>
        /// With Old null, every access record is Added, or the result is null if there are none.
        /// Otherwise the lists are compared in order. Any difference yields set differences built
        /// with Except, which drops duplicates, and an unchanged list yields null.
        /// </summary>
        private ParseChangesResult<AccessRecord> ParseAccessRecords(INChange change)
        {
            var result = new ParseChangesResult<AccessRecord>();
            if (change.Old == null)
            {
                if (change.New.Access.Any())
                {
                    result.Added.AddRange(change.New.Access);
                    return result;
                }
            }
            else if (!change.Old.Access.SequenceEqual(change.New.Access))
            {
                result.Added.AddRange(change.New.Access.Except(change.Old.Access));
                result.Removed.AddRange(change.Old.Access.Except(change.New.Access).ToList());
                return result;
            }

            return null;
        }

        private ParseChangesResult<DRelation> ParseRelations(INChange change)
        {
            var result = new ParseChangesResult<DRelation>();

            if (change.Old == null)
            {
                if (change.New.Relations.Any())
                {
                    result.Added.AddRange(change.New.Relations);
                    return result;
                }
            }
            else if (!change.Old.Relations.SequenceEqual(change.New.Relations))
            {
                var added = change.New.Relations.Except(change.Old.Relations).ToList();
                var removed = change.Old.Relations.Except(change.New.Relations).ToList();

                result.Added.AddRange(added);
                result.Removed.AddRange(removed);

                // A SourceFiles link whose target is unchanged but whose version differs shows up as
                // one removal plus one addition. It is reported as Changed as well, and it still
                // stays in Added and Removed.
                foreach (var addedRelation in added.Where(x => x.Type == RelationType.SourceFiles))
                {
                    // Example: the old object has SourceFiles to target T at version V1 and the
                    // new one has T at V2. If the two relations are unequal, V1 lands in removed
                    // and V2 in added, and this match then adds the V2 relation to Changed.
                    if (removed.Any(x => x.TargetId == addedRelation.TargetId && x.Type == RelationType.SourceFiles && x.VersionId != addedRelation.VersionId))
                    {
                        result.Changed.Add(addedRelation);
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Compares only the files of the actual snapshot. Unlike the Except-based parsers, the
        /// Contains loops keep duplicates and the order of each list.
        /// </summary>
        private ParseChangesResult<INFile> ParseFiles(INChange change)
        {
            var result = new ParseChangesResult<INFile>();
            if (change.Old == null)
            {
                if (change.New.ActualFileSnapshot.Files.Any())
                {
                    result.Added.AddRange(change.New.ActualFileSnapshot.Files);
                    return result;
                }
            }
            else if (!change.Old.ActualFileSnapshot.Files.SequenceEqual(change.New.ActualFileSnapshot.Files))
            {
                foreach (var file in change.New.ActualFileSnapshot.Files)
                {
                    if (!change.Old.ActualFileSnapshot.Files.Contains(file)) result.Added.Add(file);
                }

                foreach (var file in change.Old.ActualFileSnapshot.Files)
                {
                    if (!change.New.ActualFileSnapshot.Files.Contains(file)) result.Removed.Add(file);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// With Old null, the actual snapshot (when not empty) and all previous snapshots are
        /// Added. Otherwise only PreviousFileSnapshots are compared and the actual snapshot is not
        /// inspected. Removed is never filled, and the method never returns null.
        /// </summary>
        private ParseChangesResult<INFilesSnapshot> ParseFileSnapshots(INChange change)
        {
            var result = new ParseChangesResult<INFilesSnapshot>();
            if (change.Old == null)
            {
                if (!change.New.ActualFileSnapshot.IsEmpty())
                {
                    result.Added.Add(change.New.ActualFileSnapshot);
                }
            }

            // When New has no previous snapshots, control falls through to the final return, so an
            // actual snapshot added above is still returned.
            if (change.Old == null)
            {
                if (change.New.PreviousFileSnapshots.Any())
                {
                    result.Added.AddRange(change.New.PreviousFileSnapshots);
                    return result;
                }
            }
            else if (!change.Old.PreviousFileSnapshots.SequenceEqual(change.New.PreviousFileSnapshots))
            {
                foreach (var fileSnapshot in change.New.PreviousFileSnapshots)
                {
                    if (!change.Old.PreviousFileSnapshots.Contains(fileSnapshot)) result.Added.Add(fileSnapshot);
                }
                
                // Pairs old and new snapshots by their Created value; a pair that differs under
                // Equals puts the old instance in Changed. Example: old [A at t1] and new [A' at
                // t1, B at t2], with A' unequal to A, give Added A' and B, and Changed A.
                for (int i = 0; i < change.Old.PreviousFileSnapshots.Count; i++)
                {
                    var oldSnapshot = change.Old.PreviousFileSnapshots.ElementAt(i);
                    var newSnapshot = change.New.PreviousFileSnapshots.FirstOrDefault(x => x.Created == oldSnapshot.Created);
                    // An old snapshot with no counterpart of the same Created value is skipped,
                    // not reported as removed.
                    if(newSnapshot == null) continue;
                    if(!oldSnapshot.Equals(newSnapshot)) result.Changed.Add(oldSnapshot);
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// With Old null, each attribute becomes an Added entry with only NewValue set, and an
        /// empty dictionary yields an empty result rather than null. Otherwise an unchanged
        /// sequence of key-value pairs yields null.
        /// </summary>
        private ParseChangesResult<AttributeResult> ParseAttributes(INChange change)
        {
            var result = new ParseChangesResult<AttributeResult>();

            if (change.Old == null)
            {
                if (change.New.Attributes.Any())
                {
                    foreach (var attribute in change.New.Attributes)
                    {
                        result.Added.Add(new AttributeResult
                        {
                            AttributeName = attribute.Key,
                            NewValue = attribute.Value,
                        });
                    }
                    return result;
                }
            }
            else if (change.Old != null && !change.Old.Attributes.SequenceEqual(change.New.Attributes))
            {
                foreach (var attribute in change.New.Attributes)
                {
                    if (change.Old == null || !change.Old.Attributes.ContainsKey(attribute.Key))
                        result.Added.Add(new AttributeResult
                        {
                            AttributeName = attribute.Key,
                            NewValue = attribute.Value
                        });
                }
                if (change.Old != null)
                {
                    foreach (var attribute in change.Old.Attributes)
                    {
                        if (!change.New.Attributes.ContainsKey(attribute.Key))
                            result.Removed.Add(new AttributeResult
                            {
                                AttributeName = attribute.Key
                                , NewValue = attribute.Value
                            });
                    }

                    // Keys present on both sides whose values differ under Equals are Changed and
                    // carry both values. Example: old {Name: A} and new {Name: B, Code: 1} give
                    // Added Code and Changed Name from A to B.
                    foreach (var attribute in change.Old.Attributes.Where(x =>
                        change.New.Attributes.ContainsKey(x.Key) && !x.Value.Equals(change.New.Attributes[x.Key])))
                    {
                        result.Changed.Add(new AttributeResult
                        {
                            AttributeName = attribute.Key,
                            NewValue = change.New.Attributes[attribute.Key],
                            OldValue = attribute.Value
                        });
                    }
                }

                return result;
            }

            return change.Old == null ? result : null;
        }


        /// <summary>
        /// True when the actual snapshot gained files while change.GetNewFileIds reports none. A
        /// null file result, including an unchanged file list, gives false.
        /// </summary>
        private bool ParseIsVersionActualized(INChange change, ParseChangesResult<INFile> parsedFiles)
        {
            return parsedFiles != null 
                && parsedFiles.Added.Any() 
                && !change.GetNewFileIds().Any();
        }

        /// <summary>
        /// Added and Removed compare, by Id, requests gathered from the last previous snapshot and
        /// the actual snapshot of each side. Except also collapses repeated Ids.
        /// </summary>
        private ParseChangesResult<INSignatureRequest> ParseSignatureRequests(INChange change)
        {
            var result = new ParseChangesResult<INSignatureRequest>();

            var old = FillRequests(change.Old);
            var added = FillRequests(change.New);
            
            result.Added.AddRange(added.Except(old, new IdComparer()));
            result.Removed.AddRange(old.Except(added, new IdComparer()));

            // A new object has no old state to compare, so Changed stays empty.
            if(change.Old == null) return result;

            // Changed looks only at the actual snapshots. A request found on both sides with the
            // same Id but unequal under Equals is added as its new instance, and requests with no
            // old match are skipped.
            var newSignRequests = change.New.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests);
            var oldSignRequests = change.Old.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests).ToList();

            foreach (var signatureRequest in newSignRequests)
            {
                var oldSignatureRequest = oldSignRequests.FirstOrDefault(x => x.Id == signatureRequest.Id);
                if (oldSignatureRequest == null)
                {
                    continue;
                }

                if(!oldSignatureRequest.Equals(signatureRequest)) result.Changed.Add(signatureRequest);
            }

            return result;
        }


        /// <summary>
        /// Returns an empty list for a null object. Otherwise the requests of the last entry in
        /// PreviousFileSnapshots come first, followed by those of the actual snapshot.
        /// </summary>
        private List<INSignatureRequest> FillRequests(INObject change)
        {
            var changes = new List<INSignatureRequest>();
            if (change == null) return changes;

            var old = change.PreviousFileSnapshots.LastOrDefault();

            if (old != null)
            {
                changes.AddRange(old.Files.SelectMany(x => x.SignatureRequests));
            }

            changes.AddRange(change.ActualFileSnapshot.Files.SelectMany(x => x.SignatureRequests));
            return changes;
        }

        /// <summary>
        /// True only when the change has no old state and has a new one.
        /// </summary>
        private bool ParseCreated(INChange change)
        {
            return change.Old == null && change.New != null;
        }
    }
}
