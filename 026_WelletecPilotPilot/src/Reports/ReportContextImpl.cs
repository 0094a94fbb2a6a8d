/*
 * Backs every ReportContext. On construction and on each InvalidateCache it loads all types,
 * people, organisation units, user states and state machines from the projections repository into
 * dictionaries and lists of report wrappers, and it answers metadata lookups from those snapshots.
 * Objects are loaded on demand through ReportDataSource and kept in a Guid-keyed cache until the
 * next invalidation, while searches, history, chats and messages are fetched anew on each call.
 * Every wrapper receives this instance. Metadata, object, history and chat lookups throw
 * InvalidOperationException once the instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls.Tools;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using IContextWrapper = Welletec.Pilot.ProjectionsRepository.IContextWrapper;

namespace Welletec.Pilot.Pilot.Reports
{
    internal class ReportContextImpl : IReportContext, IDisposable
    {
        /// <summary>
        /// Grows with each newly loaded object and is emptied only by InvalidateCache or Dispose.
        /// </summary>
        private readonly Dictionary<Guid, RObject> _objectsCache = new Dictionary<Guid, RObject>();

        private readonly IContextWrapper _context;

        private readonly ReportDataProvider _reportDataProvider;

        private RPerson _currentPerson;
        /// <summary>
        /// These snapshots are rebuilt as a whole by LoadMetadata, so lookups served from them do
        /// not see repository changes until the next InvalidateCache.
        /// </summary>
        private Dictionary<int, RType> _types;
        private Dictionary<int, RPerson> _people;
        private List<INUserState> _userStates;
        private List<INUserStateMachine> _stateMachines;
        private Dictionary<int, ROrganisationUnit> _organisationUnits;

        private bool _disposed;

        /// <summary>
        /// Metadata is loaded eagerly, so construction already queries the repository.
        /// </summary>
        internal ReportContextImpl(IContextWrapper context)
        {
            _context = context;
            _reportDataProvider = new ReportDataProvider(context);
            LoadMetadata();
        }

        public IProjectionsRepository Repository => _reportDataProvider.Repository;

        public RPerson CurrentPerson
        {
            get
            {
                CheckDisposed();
                // Created on first read and reset to null by LoadMetadata, so it is rebuilt after
                // each invalidation.
                return _currentPerson ?? (_currentPerson = new RPerson(_reportDataProvider.Repository.CurrentPerson(), this));
            }
        }

        [Obsolete("The Tasks property is not supported anymore. Use the Objects property instead.")]
        public IList<RTask> Tasks
        {
            get
            {
                throw new NotSupportedException(
                    "The Tasks property is not supported anymore. Use the Objects property instead.");
            }
            set
            {
                throw new NotSupportedException(
                    "The Tasks property is not supported anymore. Use the Objects property instead.");
            }
        }

        /// <summary>
        /// This implementation holds no Objects list; ReportContext keeps its own, and both
        /// accessors here throw.
        /// </summary>
        public IList<RObject> Objects
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }


        public RType GetType(int id)
        {
            CheckDisposed();
            // An unknown id gives null instead of throwing.
            return !_types.TryGetValue(id, out var type) ? null : type;
        }

        public RType GetType(string name)
        {
            CheckDisposed();
            // Deleted types are skipped. When several live types share the name, the first one in
            // dictionary enumeration order wins.
            return _types.Values.FirstOrDefault(x => !x.IsDeleted && x.Name == name);
        }

        public IList<RType> GetTypes()
        {
            CheckDisposed();
            // The entry with Id 0 is left out of the list but is still reachable through
            // GetType(0).
            return _types.Values.Where(x => x.Id != 0).ToList();
        }

        public IList<INUserState> GetUserStates()
        {
            CheckDisposed();
            return _userStates;
        }

        public IList<INUserStateMachine> GetStateMachines()
        {
            CheckDisposed();
            return _stateMachines;
        }

        public ROrganisationUnit GetOrganisationUnit(int id)
        {
            CheckDisposed();
            return !_organisationUnits.TryGetValue(id, out var orgUnit) ? null : orgUnit;
        }

        public IList<ROrganisationUnit> GetOrganisationUnits()
        {
            CheckDisposed();
            // As with types, the unit with Id 0 is omitted here but still returned by
            // GetOrganisationUnit(0).
            return _organisationUnits.Values.Where(x => x.Id != 0).ToList();
        }

        public RPerson GetPersonOnPosition(int id)
        {
            CheckDisposed();
            // The repository maps the unit id to its person, and that person is then looked up in
            // the people snapshot. A person missing from the snapshot therefore gives null even
            // when the repository knows one.
            var person = _reportDataProvider.Repository.GetPersonOnOrganisationUnit(id);
            if (person == null)
                return null;

            return !_people.TryGetValue(person.Id, out var result) ? null : result;
        }

        public RPerson GetPerson(int id)
        {
            CheckDisposed();
            return !_people.TryGetValue(id, out var person) ? null : person;
        }

        public IList<RPerson> GetPeople()
        {
            CheckDisposed();
            return _people.Values.ToList();
        }

        public RObject GetObject(Guid id)
        {
            // Goes through the object cache and returns null when the object could not be loaded.
            return GetObjects(new[] { id }).FirstOrDefault();
        }

        /// <summary>
        /// A shared cache-aware loader. Duplicate ids are collapsed, ids already cached are
        /// answered from the cache, and only the rest are loaded, filtered, converted and stored.
        /// For example, asked for A, B, A with A cached, it loads only B and returns B's wrapper
        /// followed by A's. Ids the data source does not return are neither cached nor reported, so
        /// the result can be shorter than the request.
        /// </summary>
        private IList<T> Load<T>(IEnumerable<Guid> ids, Dictionary<Guid, T> cache, Func<IObject, bool> filter, Func<IObject, T> converter) where T : IWithId
        {
            var idsSet = new HashSet<Guid>(ids);
            // An empty request returns a fresh empty list without touching the data source.
            if (!idsSet.Any())
            {
                return new List<T>();
            }

            // load data from cache
            var cachedItems = idsSet.Intersect(cache.Keys).Select(x => cache[x]).ToList();
            // After this step idsSet holds only the ids still missing, and if none remain no load
            // happens.
            idsSet.ExceptWith(cache.Keys);
            if (!idsSet.Any())
            {
                return cachedItems.ToList();
            }
            
            // load missing data
            var items = ReportDataSource.LoadObjects(idsSet, _reportDataProvider, _context)
                .Where(filter)
                .Select(x => converter.Invoke(x))
                .ToList();
            foreach (var item in items)
            {
                // Storing by item.Id means a later request for the same id is served from the
                // cache until InvalidateCache.
                cache[item.Id] = item;
            }

            // return requested data
            return items.Union(cachedItems).ToList();
        }

        public IList<RObject> GetObjects(IEnumerable<Guid> ids)
        {
            CheckDisposed();
            // The filter passes every loaded object, and each one is wrapped as an RObject tied to
            // this context.
            return Load(ids, _objectsCache, x => true, x => new RObject(x, this));
        }

        public IList<RObject> GetObjects(IQueryBuilder builder, Guid? contextId = null)
        {
            CheckDisposed();

            // Search results neither use nor fill the object cache, so repeated searches build new
            // wrappers.
            return ReportDataSource.SearchAndLoadObjects(builder, contextId, _reportDataProvider, _context)
                .Select(x => new RObject(x, this))
                .ToList();
        }

        public IList<RHistoryItem> GetHistoryItems(IReadOnlyCollection<Guid> ids)
        {
            CheckDisposed();
            return ReportDataSource.LoadHistoryItems(ids, _reportDataProvider)
                .Select(x =>
                {
                    // Each history item gets its own PObject, initialised from the object data
                    // carried by that item rather than taken from the object cache.
                    var pObject = new PObject(x.ObjectId, _reportDataProvider.Repository, _reportDataProvider.Dispatcher);
                    pObject.Init(x.Object, true);
                    return new RHistoryItem(x, new RObject(pObject, this));
                })
                .ToList();
        }

        [Obsolete("The GetTask method is not supported anymore. Use the GetObject method instead.")]
        public RTask GetTask(Guid id)
        {
            throw new NotSupportedException("The GetTask method is not supported anymore. Use the GetObject method instead.");
        }

        [Obsolete("The GetTasks method is not supported anymore. Use the GetObjects method instead.")]
        public IList<RTask> GetTasks(IEnumerable<Guid> ids)
        {
            throw new NotSupportedException("The GetTasks method is not supported anymore. Use the GetObjects method instead.");
        }

        [Obsolete("The GetTasks method is not supported anymore. Use the GetObjects method instead.")]
        public IList<RTask> GetTasks(IQueryBuilder builder)
        {
            throw new NotSupportedException("The GetTasks method is not supported anymore. Use the GetObjects method instead.");
        }

        public System.IO.Stream OpenFile(INFile file)
        {
            var storage = _context.GetFileStorage();
            // Opens the stored file when the storage already has its id; otherwise it asks the
            // storage to create the file from its descriptor.
            return storage.Exists(file.Id) ? storage.Open(file.Id) : storage.Create(file);
        }

        public string GetPilotUrl(Guid targetObjectId, DateTime? versionUtc = null)
        {
            // A single object and version pair is passed in, and the first resulting URL is
            // returned.
            var urls = ClipboardCopyObjectLink.GetPilotUrls(new[] {Tuple.Create(targetObjectId, versionUtc)},
                _context);
            return urls.First();
        }

        public List<RChatMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber)
        {
            CheckDisposed();
            return ReportDataSource.LoadMessages(chatId, dateFromUtc, dateToUtc, maxNumber, _reportDataProvider).Select(x => new RChatMessage(x, this)).ToList();
        }

        public RChatInfo LoadChat(Guid chatId)
        {
            CheckDisposed();
            return new RChatInfo(ReportDataSource.LoadChat(chatId, _reportDataProvider), this);
        }

        #region Implementation of IReportContext
        /// <summary>
        /// Clears cached objects and rebuilds every metadata snapshot. Wrappers created earlier
        /// still refer to this instance but are no longer in its dictionaries.
        /// </summary>
        public void InvalidateCache()
        {
            _objectsCache.Clear();
            LoadMetadata();
        }
        #endregion

        /// <summary>
        /// Replaces each dictionary and list with new wrappers instead of updating them in place,
        /// and clears the current person so it is rebuilt lazily.
        /// </summary>
        private void LoadMetadata()
        {
            CheckDisposed();
            var repository = _reportDataProvider.Repository;
            _currentPerson = null;
            _types = repository.GetTypes().ToDictionary(x => x.Key, x => new RType(x.Value, this));
            _people = repository.GetPeople().ToDictionary(x => x.Key, x => new RPerson(x.Value, this));
            _organisationUnits = repository.GetOrganisationUnits().ToDictionary(x => x.Key, x => new ROrganisationUnit(x.Value, this));
            var metadata = repository.GetMetadata();
            _userStates = metadata.UserStates.ToList();
            _stateMachines = metadata.StateMachines.ToList();
        }

        ~ReportContextImpl()
        {
            // Dispose(false) does no work, because cleanup happens only when disposing is true.
            Dispose(false);
        }

        private void CheckDisposed()
        {
            if (_disposed)
            {
                throw new InvalidOperationException("ReportContext is disposed");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: after the first call _disposed is true and later calls do nothing. It
        /// disposes the data provider and empties every cache and snapshot, so any further guarded
        /// call throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                // dispose managed resources
                _reportDataProvider.Dispose();

                _currentPerson = null;
                _disposed = true;

                _types.Clear();
                _people.Clear();
                _organisationUnits.Clear();
                _userStates.Clear();
                _stateMachines.Clear();
                _objectsCache.Clear();
            }
        }

    }
}
