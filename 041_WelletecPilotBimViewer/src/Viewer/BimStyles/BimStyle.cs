/*
 * Represents one display style stored as a repository object and keeps a per-search-set color and
 * hide flag for it. Update reads those settings from relations on the source object whose names
 * start with a fixed prefix. OpenSetAsync lets the user pick search sets or folders, expands the
 * folders into the sets inside them, and subscribes to every chosen set. The class observes those
 * subscriptions itself: when a set moves to the recycle bin its setting is parked and switched
 * off, when it comes back the setting is restored, and when it is deleted permanently its
 * subscription is dropped.
 */
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    /// <summary>
    /// Serves as both the browser item for the style and the observer passed to every search-set
    /// subscription it opens, so OnNext receives changes for all of them.
    /// </summary>
    public class BimStyle : BrowserItem, IObserver<IDataObject>, IDisposable
    {
        private readonly IObjectsRepository _objectsRepository;
        private readonly IType _searchFolderType;
        private readonly IType _searchSetType;
        private IDialogService _dialogService;
        private IBimStylesHolder _bimStylesHolder;
        private bool _isInitialized;
        /// <summary>
        /// Holds one subscription per search-set id; its keys also mark which sets OpenSetAsync
        /// skips as already chosen.
        /// </summary>
        private Dictionary<Guid, IDisposable> searchSetSubscriptions = new Dictionary<Guid, IDisposable>();
        /// <summary>
        /// Is true only for a style built with the constructor that takes no data object, until
        /// SetIsNew changes it.
        /// </summary>
        private bool _isNew;
        private bool _isActive;
        private bool _isSetByDefault;

        /// <summary>
        /// Loads settings from an existing object at once; with subscribe set, it also subscribes
        /// to every search set found in its relations.
        /// </summary>
        public BimStyle(IDataObject dataObject,
            IObjectsRepository repository,
            IDialogService dialogService,
            IBrowserCommandSource browserCommandSource,
            IBimStylesHolder bimStylesHolder,
            bool subscribe)
        : base(dataObject, browserCommandSource)
        {
            _objectsRepository = repository;
            _dialogService = dialogService;
            _searchFolderType = repository.GetType("bim_searchSetsFolder");
            _searchSetType = repository.GetType("bim_searchSet");
            _bimStylesHolder = bimStylesHolder;
            _isNew = false;
            UpdateInternal(Source, subscribe);
        }

        /// <summary>
        /// Builds an empty style with no source object; Update is not called here, so Id, settings
        /// and IsActive keep their defaults.
        /// </summary>
        public BimStyle(IObjectsRepository repository,
            IDialogService dialogService,
            IBrowserCommandSource browserCommandSource,
            IBimStylesHolder bimStylesHolder)
        : base(browserCommandSource)
        {
            _objectsRepository = repository;
            _dialogService = dialogService;
            _searchFolderType = repository.GetType("bim_searchSetsFolder");
            _searchSetType = repository.GetType("bim_searchSet");
            _bimStylesHolder = bimStylesHolder;
            _isNew = true;
        }

        public bool IsNew => _isNew;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }
        public bool IsSetByDefault
        {
            get => _isSetByDefault;
            set
            {
                _isSetByDefault = value;
                NotifyOfPropertyChange("IsSetByDefault");
            }
        }

        public Guid ParentId { get; set; }
        /// <summary>
        /// Maps a search-set id to its color and hide flag for sets that are currently applied.
        /// </summary>
        public Dictionary<Guid, (ColorS, bool)> StyleSettings { get; } = new Dictionary<Guid, (ColorS, bool)>();
        /// <summary>
        /// Holds the settings of sets that went to the recycle bin, so they can be restored if the
        /// set comes back.
        /// </summary>
        public Dictionary<Guid, (ColorS, bool)> SearchSetsInRecycleBin { get; } = new Dictionary<Guid, (ColorS, bool)>();
        /// <summary>
        /// Uses only the ids in StyleSettings, so it replaces any subscriptions that OpenSetAsync
        /// added for other sets.
        /// </summary>
        public void Subscribe()
        {
            Subscribe(StyleSettings.Keys.ToArray());
        }
        public void SetIsNew(bool flag)
        {
            _isNew = flag;
        }

        private void UpdateInternal(IDataObject source, bool subscribe)
        {
            Update(source);
            if (subscribe)
            {
                Subscribe();
            }
        }

        public override bool Update(IDataObject source)
        {
            Id = source.Id;
            ParentId = source.ParentId;
            // Counts as default only when the attribute exists and converts to true; a missing
            // attribute gives false.
            IsSetByDefault = (source.Attributes.TryGetValue("defaultStyle", out var res) && Convert.ToBoolean(res));
            // IsActive follows the default flag only on the first Update, so later updates keep
            // whatever the user switched.
            if (!_isInitialized)
            {
                IsActive = IsSetByDefault;
                _isInitialized = true;
            }

            // Parses a name such as "bimStyleRelation:255,0,0,128:true" into bytes 255, 0, 0, 128
            // in that order and hide true; a name without a second part, or with a non-numeric
            // color, throws.
            void AddOrUpdate(IRelation relation)
            {
                var colors = relation.Name.Split(':');
                var colorParts = colors[1].Split(',');
                var color = new ColorS((byte)int.Parse(colorParts[0]), (byte)int.Parse(colorParts[1]), (byte)int.Parse(colorParts[2]), (byte)int.Parse(colorParts[3]));
                // A name with just two colon parts, such as "bimStyleRelation:10,20,30,40", gives
                // hide false.
                var hide = colors.Length == 2 ? false : bool.Parse(colors[2]);
                StyleSettings[relation.TargetId] = (color, hide);
            }

            // Entries are only added or overwritten, so a setting whose relation is gone from the
            // source stays in StyleSettings.
            foreach (var relation in source.Relations.Where(x => x.Name.StartsWith("bimStyleRelation")).ToList())
            {
                AddOrUpdate(relation);
            }
            
            return base.Update(source);
        }

        /// <summary>
        /// Returns an empty list when the dialog gives nothing. Otherwise the search sets are
        /// returned in the order they were found, and already subscribed ones are left out.
        /// </summary>
        public async Task<List<IDataObject>> OpenSetAsync()
        {
            var searchSets = OpenSearchSet();
            if (searchSets == null)
                return new List<IDataObject>();

            // Folders are expanded breadth-first through this queue; objects that are neither a
            // set nor a folder are dropped without notice.
            var queue = new Queue<IDataObject>();
            var searchSetList = new List<IDataObject>();
            foreach (var objectInfo in searchSets)
            {
                if (searchSetSubscriptions.ContainsKey(objectInfo.Id))
                    continue;
                if (objectInfo.Type.Id == _searchSetType.Id)
                    searchSetList.Add(objectInfo);
                else
                    queue.Enqueue(objectInfo);
            }
            while (queue.Any())
            {
                var objectInfo = queue.Dequeue();
                if (searchSetSubscriptions.ContainsKey(objectInfo.Id))
                    continue;
                if (objectInfo.Type.Id == _searchSetType.Id)
                {
                    searchSetList.Add(objectInfo);
                    continue;
                }
                if (objectInfo.Type.Id == _searchFolderType.Id)
                {
                    // Loads the folder's children from the repository and queues them, so nested
                    // folders are expanded too.
                    foreach (var searchSetRelObject in await _objectsRepository.GetObjectsAsync(objectInfo.Children.ToArray(), _dialogService.Dispatcher))
                    {
                        queue.Enqueue(searchSetRelObject);
                    }
                    continue;
                }
            }

            // This resubscribes to the earlier sets together with the newly found ones.
            Subscribe(searchSetSubscriptions.Keys.Concat(searchSetList.Select(x => x.Id)).Distinct().ToArray());
            return searchSetList;
        }

        private List<IDataObject> OpenSearchSet()
        {
            var result = _dialogService.ShowSearchSetSelectionDialog(_objectsRepository, _bimStylesHolder.CoordinationModelId);
            if (result != null && result.Any())
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Disposes every current subscription before creating new ones, so calling it again does
        /// not leave duplicates behind.
        /// </summary>
        private void Subscribe(Guid[] ids)
        {
            foreach (var subscription in searchSetSubscriptions.Values)
            {
                subscription.Dispose();
            }
            searchSetSubscriptions.Clear();

            foreach (var id in ids)
            {
                searchSetSubscriptions[id] = _objectsRepository.SubscribeObjects(new Guid[] { id }).Subscribe(this);
            }
        }

        public override string ToString() => Name;

        public void Dispose()
        {
            StyleSettings.Clear();
            foreach (var subscription in searchSetSubscriptions.Values)
            {
                subscription.Dispose();
            }
            searchSetSubscriptions.Clear();
        }

        /// <summary>
        /// Ignores ids that are neither subscribed nor parked.
        /// </summary>
        public void OnNext(IDataObject value)
        {
            if (searchSetSubscriptions.ContainsKey(value.Id) || SearchSetsInRecycleBin.ContainsKey(value.Id))
            {
                ProcessObject(value);
            }
        }

        private void ProcessObject(IDataObject value)
        {
            // The setting is applied with false and moved into SearchSetsInRecycleBin, so a later
            // restore can bring back the same color and hide flag.
            if (value.ObjectStateInfo.State == ObjectState.InRecycleBin)
            {
                if (StyleSettings.TryGetValue(value.Id, out var val))
                {
                    SearchSetsInRecycleBin[value.Id] = val;
                    _bimStylesHolder.ApplyStyleSettingAsync(new KeyValuePair<Guid, (ColorS, bool)>(value.Id, val), false);
                    StyleSettings.Remove(value.Id);
                }
                return;
            }
            // Drops the subscription and any parked setting, so no further changes for this id
            // reach ProcessObject.
            if (value.ObjectStateInfo.State == ObjectState.DeletedPermanently)
            {
                searchSetSubscriptions[value.Id].Dispose();
                searchSetSubscriptions.Remove(value.Id);
                SearchSetsInRecycleBin.Remove(value.Id);
                return;
            }
            // A set leaving the recycle bin gets its parked setting applied with true and moved
            // back into StyleSettings.
            if (SearchSetsInRecycleBin.TryGetValue(value.Id, out var parkedSetting))
            {
                _bimStylesHolder.ApplyStyleSettingAsync(new KeyValuePair<Guid, (ColorS, bool)>(value.Id, parkedSetting), true);
                StyleSettings[value.Id] = parkedSetting;
                SearchSetsInRecycleBin.Remove(value.Id);
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
