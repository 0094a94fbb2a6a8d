/*
 * Turns one INChange, a pair of Old and New object states, into readable text about what differs
 * between them. Each public property covers one part of the object. It returns null when that part
 * has nothing to report, and otherwise a string or list of strings naming what was added, removed
 * or changed. ToString uses reflection to find which of these properties are non-null and joins
 * their names after the new object's Id. The class holds only the change it is given, so each read
 * recomputes its text.
 */
using System.Linq;

namespace Welletec.Pilot.Core
{
    public class ChangeDebug
    {
        /// <summary>
        /// New is read without a null check in every property, while Old == null marks a newly
        /// created object.
        /// </summary>
        private readonly INChange _change;

        public ChangeDebug(INChange change)
        {
            _change = change;
        }

        public string ParentId
        {
            get
            {
                // A null Old means a creation, which ToString reports on its own. Example: a
                // parent moving from 5 to 7 gives "5 -> 7".
                if (_change.Old == null || _change.Old.ParentId == _change.New.ParentId)
                    return null;

                return string.Format("{0} -> {1}", _change.Old.ParentId, _change.New.ParentId);
            }
        }

        public System.Collections.Generic.List<string> Children
        {
            get
            {
                // SequenceEqual is order-sensitive. Children that only change order pass this
                // check yet give no added or removed entries below, so the result is an empty,
                // non-null list that ToString still counts as a change.
                if (_change.Old == null || _change.Old.Children.SequenceEqual(_change.New.Children))
                    return null;

                var changes = new System.Collections.Generic.List<string>();

                var oldChildren = _change.Old.Children;
                var newChildren = _change.New.Children;
                // Except works by element equality and drops duplicates, so a child present on
                // both sides, at any position, appears in neither list.
                var added = newChildren.Except(oldChildren);
                var removed = oldChildren.Except(newChildren);
                foreach (var c in added)
                    changes.Add(string.Format("added {0} - {1}", c.ObjectId, c.TypeId));
                foreach (var c in removed)
                    changes.Add(string.Format("removed {0} - {1}", c.ObjectId, c.TypeId));
                return changes;
            }
        }

        public System.Collections.Generic.List<string> Relations
        {
            get
            {
                // Same pattern as Children: an order-sensitive check first, then set differences
                // give the added and removed relations, each shown by Type and TargetId.
                if (_change.Old == null || _change.Old.Relations.SequenceEqual(_change.New.Relations))
                    return null;

                var changes = new System.Collections.Generic.List<string>();

                var added = _change.New.Relations.Except(_change.Old.Relations);
                var removed = _change.Old.Relations.Except(_change.New.Relations);
                foreach (var c in added)
                    changes.Add(string.Format("added {0} - {1}", c.Type, c.TargetId));
                foreach (var c in removed)
                    changes.Add(string.Format("removed {0} - {1}", c.Type, c.TargetId));

                return changes;
            }
        }

        public string Subscribers
        {
            get
            {
                if (_change.Old == null || _change.Old.Subscribers.SequenceEqual(_change.New.Subscribers))
                    return null;

                // ToList fixes both differences, so Any and string.Join below read stored lists
                // instead of re-running Except.
                var added = _change.New.Subscribers.Except(_change.Old.Subscribers).ToList();
                var deleted = _change.Old.Subscribers.Except(_change.New.Subscribers).ToList();

                // Unlike the list properties, this one builds a single string. Both parts present
                // give "added a,b, removed c", and a pure reordering gives an empty, non-null
                // string.
                var result = string.Empty;
                if (added.Any())
                    result += string.Format("added {0}", string.Join(",", added));
                if (deleted.Any())
                {
                    if (result.Length > 0)
                        result += ", ";
                    result += string.Format("removed {0}", string.Join(",", deleted));
                }
                return result;
            }
        }

        public System.Collections.Generic.List<string> Attributes
        {
            get
            {
                // The test is the other way round here. With no Old state the property does not
                // return null but lists every New attribute as added, and only equal attribute
                // sequences give null.
                if (_change.Old != null && _change.Old.Attributes.SequenceEqual(_change.New.Attributes))
                    return null;

                var changes = new System.Collections.Generic.List<string>();
                foreach (var pair in _change.New.Attributes)
                {
                    // A key missing from Old, or no Old at all, counts as added with its new
                    // value.
                    if (_change.Old == null || !_change.Old.Attributes.ContainsKey(pair.Key))
                        changes.Add(string.Format("added {0} - {1}", pair.Key, pair.Value));
                }

                if (_change.Old != null)
                {
                    // Removed keys are those found in Old alone. The next loop reports keys on
                    // both sides whose values differ by Equals, as "changed key - old -> new"; for
                    // example, size going from 1 to 2 gives "changed size - 1 -> 2".
                    foreach (var pair in _change.Old.Attributes)
                    {
                        if (!_change.New.Attributes.ContainsKey(pair.Key))
                            changes.Add(string.Format("removed {0} - {1}", pair.Key, pair.Value));
                    }
                    foreach (var value in _change.Old.Attributes)
                    {
                        // Equals is called on the old value, so old attribute values are expected
                        // to be non-null.
                        if (_change.New.Attributes.ContainsKey(value.Key) && !value.Value.Equals(_change.New.Attributes[value.Key]))
                            changes.Add(string.Format("changed {0} - {1} -> {2}", value.Key, value.Value, _change.New.Attributes[value.Key]));
                    }
                }                

                return changes;
            }
        }

        public System.Collections.Generic.List<string> Access
        {
            get
            {
                // Each access record is written with its own ToString after "added: " or "removed:
                // ".
                if (_change.Old == null || _change.Old.Access.SequenceEqual(_change.New.Access))
                    return null;

                var result = new System.Collections.Generic.List<string>();

                var added = _change.New.Access.Except(_change.Old.Access);
                var removed = _change.Old.Access.Except(_change.New.Access);

                foreach (var record in added)
                    result.Add(string.Format("added: {0}", record));
                foreach (var record in removed)
                    result.Add(string.Format("removed: {0}", record));
                return result;
            }
        }

        public string SecretInfo
        {
            get
            {
                // SecretInfo is compared with ==, and when the two differ only the IsSecret flag
                // of each side is shown.
                if (_change.Old == null || _change.Old.SecretInfo == _change.New.SecretInfo)
                    return null;

                return string.Format("IsSecret {0} -> {1}", _change.Old.SecretInfo.IsSecret,
                    _change.New.SecretInfo.IsSecret);
            }
        }

        public System.Collections.Generic.List<string> Files
        {
            get
            {
                // Files of the current snapshot are matched with Contains, so a file counts as
                // added or removed as a whole by its equality; the text shows Name and Id.
                if (_change.Old == null || _change.Old.ActualFileSnapshot.Files.SequenceEqual(_change.New.ActualFileSnapshot.Files))
                    return null;

                var result = new System.Collections.Generic.List<string>();

                foreach (var file in _change.New.ActualFileSnapshot.Files)
                {
                    if (!_change.Old.ActualFileSnapshot.Files.Contains(file))
                        result.Add(string.Format("added {0} - {1}", file.Name, file.Id));
                }

                foreach (var file in _change.Old.ActualFileSnapshot.Files)
                {
                    if (!_change.New.ActualFileSnapshot.Files.Contains(file))
                        result.Add(string.Format("removed {0} - {1}", file.Name, file.Id));
                }

                return result;
            }
        }

        public System.Collections.Generic.List<string> FileSnapshots
        {
            get
            {
                // A snapshot in New that Old lacks is reported as added. The second loop pairs Old
                // and New snapshots by Created and reports "changed Old[i]" where a pair differs.
                // An Old snapshot with no New match is not reported.
                if (_change.Old == null || _change.Old.PreviousFileSnapshots.SequenceEqual(_change.New.PreviousFileSnapshots))
                    return null;
                var result = new System.Collections.Generic.List<string>();

                foreach (var snapshot in _change.New.PreviousFileSnapshots)
                {
                    if (!_change.Old.PreviousFileSnapshots.Contains(snapshot))
                        result.Add(string.Format("added {0} - \"{1}\"", snapshot.Created, snapshot.Reason));
                }

                for (int i = 0; i < _change.Old.PreviousFileSnapshots.Count; i++ )
                {
                    // ElementAt by index keeps i as the position shown in the message; i runs over
                    // Old's count.
                    var snapshot = _change.Old.PreviousFileSnapshots.ElementAt(i);
                    // FirstOrDefault takes the first New snapshot with the same Created value, so
                    // with two equal timestamps only the first is compared.
                    var found = _change.New.PreviousFileSnapshots.FirstOrDefault(x => x.Created == snapshot.Created);
                    if (found != null && !snapshot.Equals(found))
                        result.Add(string.Format("changed Old[{0}]", i));
                }

                return result;
            }
        }

        public string StateInfo
        {
            get
            {
                if (_change.Old == null)
                    return null;

                // Once the state info differs, a lock state other than none is reported first.
                // Only without a lock is the Old -> New state move shown, with person and date
                // taken from New.
                if (_change.Old.StateInfo.Equals(_change.New.StateInfo))
                    return null;

                if (!_change.New.StateInfo.IsLockStateNone())
                    return string.Format("Locked by {0} at {1}", _change.New.StateInfo.PersonId, _change.New.StateInfo.Date);
                return string.Format("State changed {0} -> {1} by {2} at {3}", 
                    _change.Old.StateInfo.State, _change.New.StateInfo.State, 
                    _change.New.StateInfo.PersonId, _change.New.StateInfo.Date);
            }
        }

        public override string ToString()
        {
            // A creation has nothing to compare, so only "Id created" is produced.
            if (_change.Old == null)
                return string.Format("{0} created", _change.New.Id);

            var list = new System.Collections.Generic.List<string>();
            // The public instance properties of this class are read, and each one that is non-null
            // for this change is named. Example: a new parent plus a new attribute gives "Id -
            // ParentId,Attributes", in the order reflection returns them.
            var properties = GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (var property in properties)
            {
                if (property.GetValue(this, null) != null)
                    list.Add(property.Name);
            }
            // When Old and New match in every covered part the list stays empty, so the text says
            // "nothing changed".
            if (!list.Any())
                list.Add("nothing changed");
            return string.Format("{0} - {1}", _change.New.Id, string.Join(",", list));
        }
    }
}
