/*
 * Renders the difference between the Old and New snapshots of one INChange as readable text for
 * debugging. Each public property compares one aspect: parent, children, relations, subscribers,
 * attributes, access, secret flag, files, file snapshots or state. It returns null when Old is
 * missing or that aspect is unchanged, and otherwise describes what was added, removed or changed.
 * ToString uses reflection to find which of these properties are non-null and joins their names
 * after the object id, so any public instance property added to this class becomes part of that
 * summary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.DataClasses
{
    public class ChangeDebug
    {
        /// <summary>
        /// A null Old marks a newly created object, and most properties return null in that case.
        /// </summary>
        private readonly INChange _change;

        public ChangeDebug(INChange change)
        {
            _change = change;
        }

        public string ParentId => _change.Old == null || _change.Old.ParentId == _change.New.ParentId ? null : string.Format("{0} -> {1}", _change.Old.ParentId, _change.New.ParentId);

        public List<string> Children
        {
           get
            {
                // SequenceEqual is order-sensitive, whereas Except is a set difference that
                // ignores order and drops duplicates. The same children in a new order therefore
                // pass this check yet produce an empty, non-null list.
                if (_change.Old == null || _change.Old.Children.SequenceEqual(_change.New.Children)) return null;
                    var list = new List<string>();
                    var oldChildren = _change.Old.Children;
                    var newChildren = _change.New.Children;
                var added = newChildren.Except(oldChildren);
                var removed = oldChildren.Except(newChildren);
                foreach (var c in added)
                {
                    list.Add(string.Format("added {0} - {1}", c.ObjectId, c.TypeId));
                }
                foreach (var c in removed)
                {
                    list.Add(string.Format("removed {0} - {1}", c.ObjectId, c.TypeId));
                }
                return list;
            }
        }

        public List<string> Relations
        {
            get
            {
                if (_change.Old == null || _change.Old.Relations.SequenceEqual(_change.New.Relations)) return null;
                var list = new List<string>();
                var added = _change.New.Relations.Except(_change.Old.Relations);
                var removed = _change.Old.Relations.Except(_change.New.Relations);
                foreach (var change in added)
                {
                    list.Add(string.Format("added {0} - {1}", change.Type, change.TargetId));
                }
                foreach (var change in removed)
                {
                    list.Add(string.Format("removed {0} - {1}", change.Type, change.TargetId));
                }
                return list;
            }
        }

        public string Subscribers
        {
            get
            {
                if (_change.Old == null || _change.Old.Subscribers.SequenceEqual(_change.New.Subscribers)) return null;
                // The result reads like "added x,y, removed z"; the comma separator goes in only
                // when both parts are present.
                var added = _change.New.Subscribers.Except(_change.Old.Subscribers).ToList();
                var remove = _change.Old.Subscribers.Except(_change.New.Subscribers).ToList();

                string res = string.Empty;
                if (added.Any())
                    res += "added " + string.Join(",", added);

                if (remove.Any())
                {
                    if (res.Length > 0) res += ", ";
                    res += "removed " + string.Join(",", remove);
                }
                return res;
            }
        }

        public List<string> Attributes
        {
            get
            {
                // The only property that still reports when Old is null: every New attribute is
                // then listed as added. The three passes that follow compare by key and yield
                // added, removed and changed entries, a change being a key present on both sides
                // whose values differ by Equals.
                if (_change.Old != null && _change.Old.Attributes.SequenceEqual(_change.New.Attributes)) return null;
                var list = new List<string>();
                foreach (var attr in _change.New.Attributes)
                {
                    if (_change.Old == null || !_change.Old.Attributes.ContainsKey(attr.Key))
                        list.Add(string.Format("added {0} - {1}", attr.Key, attr.Value));
                }

                if (_change.Old != null)
                {
                    foreach (var attr in _change.Old.Attributes)
                    {
                        if (!_change.New.Attributes.ContainsKey(attr.Key))
                            list.Add(string.Format("removed {0} - {1}", attr.Key, attr.Value));
                    }

                    foreach (var attr in _change.Old.Attributes)
                    {
                        if (_change.New.Attributes.ContainsKey(attr.Key) && !attr.Value.Equals(_change.New.Attributes[attr.Key]))
                            list.Add(string.Format("changed {0} - {1} -> {2}", attr.Key, attr.Value, _change.New.Attributes[attr.Key]));
                    }
                }

                return list;
            }
        }

        public List<string> Access
        {
            get
            {
                if (_change.Old == null || _change.Old.Access.SequenceEqual(_change.New.Access)) return null;
                var list = new List<string>();
                var added = _change.New.Access.Except(_change.Old.Access);
                foreach (var accessRecord in added)
                {
                    list.Add(string.Format("added: {0}", accessRecord));
                }

                var removed = _change.Old.Access.Except(_change.New.Access);
                foreach (var accessRecord in removed)
                {
                    list.Add(string.Format("removed: {0}", accessRecord));
                }
                return list;
            }
        }

        public string SecretInfo => _change.Old == null || _change.Old.SecretInfo == _change.New.SecretInfo ? null : string.Format("IsSecret {0} -> {1}", _change.Old.SecretInfo.IsSecret, _change.New.SecretInfo.IsSecret);

        public List<string> Files
        {
            get
            {
                // Files are matched with Contains, so a file is listed as added or removed when no
                // equal file exists on the other side.
                if (_change.Old == null || _change.Old.ActualFileSnapshot.Files.SequenceEqual(_change.New.ActualFileSnapshot.Files)) return null;
                var list = new List<string>();
                foreach (var file in _change.New.ActualFileSnapshot.Files)
                {
                    if (!_change.Old.ActualFileSnapshot.Files.Contains(file)) list.Add(string.Format("added {0} - {1}", file.Name, file.Id));
                }
                foreach (var file in _change.Old.ActualFileSnapshot.Files)
                {
                    if (!_change.New.ActualFileSnapshot.Files.Contains(file)) list.Add(string.Format("removed {0} - {1}", file.Name, file.Id));
                }

                return list;
            }
        }

        public List<string> FileSnapshots
        {
            get
            {
                // New snapshots are reported as added when Old has no equal one. Then each Old
                // snapshot is paired with the first New snapshot that has the same Created value,
                // and a differing pair is reported by its index in Old, e.g. "changed Old[2]".
                if (_change.Old == null || _change.Old.PreviousFileSnapshots.SequenceEqual(_change.New.PreviousFileSnapshots)) return null;

                var list = new List<string>();
                foreach (var snapshot in _change.New.PreviousFileSnapshots)
                {
                    if (!_change.Old.PreviousFileSnapshots.Contains(snapshot)) list.Add(string.Format("added {0} - \"{1}\"", snapshot.Created, snapshot.Reason));
                }

                for (int i = 0; i < _change.Old.PreviousFileSnapshots.Count; i++)
                {
                    var snapshot = _change.Old.PreviousFileSnapshots.ElementAt(i);
                    var newSnapshot = _change.New.PreviousFileSnapshots.FirstOrDefault(x => x.Created == snapshot.Created);
                    if (newSnapshot != null && !snapshot.Equals(newSnapshot)) list.Add(string.Format("changed Old[{0}]", i));
                }

                return list;
            }
        }

        public string StateInfo
        {
            get
            {
                if (_change.Old == null) return null;
                if (_change.Old.StateInfo.Equals(_change.New.StateInfo)) return null;
                // Any lock state on New other than none is reported as a lock by the person and
                // date stored on New; otherwise the message shows the old and new State values.
                return !_change.New.StateInfo.IsLockStateNone() ? 
                    string.Format("Locked by {0} at {1}", _change.New.StateInfo.PersonId, _change.New.StateInfo.Date) 
                    : string.Format("State changed {0} -> {1} by {2} at {3}",
                        _change.Old.StateInfo.State, _change.New.StateInfo.State, _change.New.StateInfo.PersonId, _change.New.StateInfo.Date);
            }
        }

        public override string ToString()
        {
            // Creation is handled before the reflection pass, which matters because Attributes is
            // non-null even when Old is null.
            if (_change.Old == null) return string.Format("{0} created", _change.New.Id);
            var list = new List<string>();
            var props = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Every property getter runs here, so ToString performs every comparison above; a
            // property counts when its value is non-null, even when it is an empty list or string.
            props.Where(x => x.GetValue(this, null) != null).ToList().ForEach(x=>list.Add(x.Name));
            if (!list.Any()) list.Add("nothing changed");
            return string.Format("{0} - {1}", _change.New.Id, string.Join(",", list));
        }
    }
}
