/*
 * Compares two INObject states part by part and returns ComparisonChanges flags naming each part
 * that differs, or None when all parts match. Compare builds the result by OR-ing in one flag per
 * differing part, and AreEqual is true only when no flag is set.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class Comparer
    {
        public static bool AreEqual(INObject a, INObject b)
        {
            // AreEqual uses the default ignoreLastChange of false, so two states that differ only
            // in LastChange are not equal.
            return Compare(a, b) == ComparisonChanges.None;
        }

        public static ComparisonChanges Compare(INObject a, INObject b, bool ignoreLastChange = false)
        {
            // A creation has no old object: it differs from null in every part.
            if (a == null || b == null)
                return a == b ? ComparisonChanges.None : ComparisonChanges.All;

            var result = ComparisonChanges.None;
            // The scalar fields, StateInfo, Created and the Context sequence are folded into the
            // single Fields flag, so any one of them differing sets only that flag.
            var areFieldsEqual = a.Id == b.Id &&
                                 a.ParentId == b.ParentId &&
                                 a.TypeId == b.TypeId &&
                                 a.CreatorId == b.CreatorId &&
                                 a.StateInfo.Equals(b.StateInfo) &&
                                 a.Created.Equals(b.Created) &&
                                 a.StateInfo.Equals(b.StateInfo) &&
                                 a.Context.SequenceEqual(b.Context);

            // With ignoreLastChange true, LastChange is left out, and an object that differs only
            // in it compares as None.
            if (!ignoreLastChange)
                areFieldsEqual &= a.LastChange == b.LastChange;
            if (!areFieldsEqual)
                result |= ComparisonChanges.Fields;

            if (!a.Attributes.SequenceEqual(b.Attributes))
                result |= ComparisonChanges.Attributes;

            if (!a.Children.SequenceEqual(b.Children))
                result |= ComparisonChanges.Children;

            if (!a.Relations.SequenceEqual(b.Relations))
                result |= ComparisonChanges.Relations;

            // Current files and previous snapshots share the FileSnapshots flag. Both sequences
            // are compared in order, so a reordering alone counts as a change.
            if (!(a.ActualFileSnapshot.Files.SequenceEqual(b.ActualFileSnapshot.Files) &&
                a.PreviousFileSnapshots.SequenceEqual(b.PreviousFileSnapshots)))
                result |= ComparisonChanges.FileSnapshots;

            if (!a.Access.SequenceEqual(b.Access))
                result |= ComparisonChanges.Access;

            if (a.SecretInfo != b.SecretInfo)
                result |= ComparisonChanges.SecretInfo;

            // Client should always update if subscribers is empty to avoid possible synchronization issues
            if (!a.Subscribers.SequenceEqual(b.Subscribers))
                result |= ComparisonChanges.Subsribers;

            return result;
        }
    }
}
