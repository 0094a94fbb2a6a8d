/*
 * Keeps two most-recently-used id lists, one for objects and one for tasks, and persists them
 * through the settings serializer. Each DashboardHistoryProvider stores ids in a linked list,
 * newest first, capped at ten entries, and raises a weak change event after every addition.
 * Initialize restores the saved lists and Save writes them back. The defaults given to the
 * serializer are empty providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    [Serializable]
    public class DashboardHistoryProvider : IDashboardHistoryProvider
    {
        /// <summary>
        /// Event subscribers are kept out of serialization.
        /// </summary>
        [NonSerialized]
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _objectsIdsChangedEvent = new FastSmartWeakEventThreadSafe<EventHandler>();

        [NonSerialized]
        private readonly int _objectsLimit = 10;

        private LinkedList<Guid> _objectsStorage = new LinkedList<Guid>();

        /// <summary>
        /// The list is serialized as repeated Guid elements. The setter rebuilds the linked list
        /// and treats a null array as empty.
        /// </summary>
        [XmlElement("Guid")]
        public Guid[] ObjectsStorage
        {
            get => _objectsStorage.ToArray();
            set => _objectsStorage = new LinkedList<Guid>(value ?? new Guid[0]);
        }

        public event EventHandler ObjectsIdsChanged
        {
            add => _objectsIdsChangedEvent.Add(value);
            remove => _objectsIdsChangedEvent.Remove(value);
        }

        /// <summary>
        /// A repeated id is moved to the front instead of being added twice. With ten ids stored,
        /// adding an eleventh new id drops the oldest from the end. The event fires even when the
        /// order does not change, for example when the id was already first.
        /// </summary>
        public void AddObjectId(Guid id)
        {
            if (_objectsStorage.Contains(id))
                _objectsStorage.Remove(id);
            _objectsStorage.AddFirst(id);
            if (_objectsStorage.Count > _objectsLimit) _objectsStorage.RemoveLast();
            _objectsIdsChangedEvent.Raise(this, EventArgs.Empty);
        }

        public IEnumerable<Guid> GetObjectsIds()
        {
            // ObjectsStorage returns a fresh array copy, so callers cannot change the stored list
            // through the result.
            var ids = ObjectsStorage;
            return ids?.AsEnumerable() ?? Enumerable.Empty<Guid>();
        }
    }

    public class NewTabDashboardService : INewTabDashboardService, ISupportSettingsSerialization
    {
        public NewTabDashboardService()
        {
            ObjectsProvider = new DashboardHistoryProvider();
            TasksProvider = new DashboardHistoryProvider();
        }

        [SerializableSetting]
        public IDashboardHistoryProvider ObjectsProvider { get; set; }

        [SerializableSetting]
        public IDashboardHistoryProvider TasksProvider { get; set; }

        public void Initialize()
        {
            SettingsSerializer.Current.Restore(this);
        }

        public void Save()
        {
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName => "NewTabDashboardService";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
            // Keys match the names of the properties marked SerializableSetting.
            defaultValuesByName.Add("ObjectsProvider", new DashboardHistoryProvider());
            defaultValuesByName.Add("TasksProvider", new DashboardHistoryProvider());
        }

        public bool Convert(ref object value, int version)
        {
            // Reports no conversion for any stored version.
            return false;
        }
    }
}
