/*
 * Keeps two bounded, persisted lists of recently added ids, one for objects and one for project
 * items. Each is a queue capped at 100 entries, and the oldest entry drops out when the cap is
 * passed. The constructor restores both lists through the settings serializer, which fills them
 * through the public list properties. Every successful add or removal saves the whole provider and
 * then raises the matching change event. Adding an id that is already present returns false and
 * neither saves nor raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class AvailableForMeProvider : IAvailableForMeProvider, ISupportSettingsSerialization
    {
        private Queue<Guid> _objectsStorage;
        private Queue<Guid> _projectItemsStorage;

        /// <summary>
        /// This is the view the serializer uses. The getter copies the queue oldest first, or
        /// yields null if nothing was ever stored; the setter rebuilds the queue and treats null as
        /// empty.
        /// </summary>
        [SerializableSetting(Version = 5)]
        public List<Guid> ObjectsIds
        {
            get => _objectsStorage?.ToList();
            set => _objectsStorage = new Queue<Guid>(value ?? Enumerable.Empty<Guid>());
        }

        [SerializableSetting]
        public List<Guid> ProjectItemsIds
        {
            get => _projectItemsStorage?.ToList();
            set => _projectItemsStorage = new Queue<Guid>(value ?? Enumerable.Empty<Guid>());
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler> _objectsIdsChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _projectItemsIdsChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();
        private readonly int _itemsLimit = 100;

        public AvailableForMeProvider()
        {
            SettingsSerializer.Current.Restore(this);
        }

        /// <summary>
        /// Enumerating a Queue goes from oldest to newest, so reversing it returns the most
        /// recently added object first; the project-item list below is returned oldest first.
        /// </summary>
        public IEnumerable<Guid> GetObjectsIds()
        {
            return _objectsStorage?.Reverse().AsEnumerable() ?? Enumerable.Empty<Guid>();
        }

        public IEnumerable<Guid> GetProjectItemsIds()
        {
            return _projectItemsStorage?.AsEnumerable() ?? Enumerable.Empty<Guid>();
        }

        public bool AddObjectId(Guid id)
        {
            if (_objectsStorage == null)
                _objectsStorage = new Queue<Guid>();

            if (_objectsStorage.Contains(id))
                return false;

            // With the limit at 100, enqueueing the 101st id raises Count to 101, and the oldest
            // id is then dequeued so exactly 100 remain.
            _objectsStorage.Enqueue(id);
            if (_objectsStorage.Count > _itemsLimit)
                _objectsStorage.Dequeue();

            SettingsSerializer.Current.Save(this);

            _objectsIdsChangedEvent.Raise(this, EventArgs.Empty);

            return true;
        }

        public void RemoveObjectIds(IReadOnlyList<Guid> ids)
        {
            // Rebuilds the queue without the given ids and keeps the order of the ids that remain.
            // Ids that are not present are ignored, and the event is raised even when nothing was
            // removed.
            _objectsStorage = new Queue<Guid>(ObjectsIds.Where(id => !ids.Contains(id)));
            SettingsSerializer.Current.Save(this);
            _objectsIdsChangedEvent.Raise(this, EventArgs.Empty);
        }

        public bool AddProjectItemId(Guid id)
        {
            if (_projectItemsStorage == null)
                _projectItemsStorage = new Queue<Guid>();

            if (_projectItemsStorage.Contains(id))
                return false;

            _projectItemsStorage.Enqueue(id);
            if (_projectItemsStorage.Count > _itemsLimit)
                _projectItemsStorage.Dequeue();

            SettingsSerializer.Current.Save(this);

            _projectItemsIdsChangedEvent.Raise(this, EventArgs.Empty);

            return true;
        }

        public event EventHandler ObjectsIdsChanged
        {
            add { _objectsIdsChangedEvent.Add(value); }
            remove { _objectsIdsChangedEvent.Remove(value); }
        }

        public event EventHandler ProjectItemsIdsChanged
        {
            add { _projectItemsIdsChangedEvent.Add(value); }
            remove { _projectItemsIdsChangedEvent.Remove(value); }
        }

        public string UniqueName => "AvailableForMeProvider";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
