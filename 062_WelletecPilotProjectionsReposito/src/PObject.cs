/*
 * Presents one repository object by id, starting with an empty record until Init supplies its data
 * and marks it loaded, or until SetNoData or SetNonExistent records why there is none. Most
 * properties read straight from that record. Parent, type, creator, last editor, user states and
 * synchronization state are looked up through the repository by id. Creator and editor are cached
 * after the first lookup and cleared by each Init call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository.Properties;
using Welletec.Pilot.ClientCore.Extensions;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class PObject : INotifyPropertyChanged, IObject
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly Guid _id;
        private DataState _dataState;
        private INPerson _createdBy;
        private INPerson _modifiedBy;
        private INObject _source;

        public PObject(Guid id, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _dispatcher = dispatcher;
            _id = id;
            // Until Init runs, the shared empty record stands in for real data; the Type and
            // Source getters test for it explicitly.
            _source = DObject.Null;
        }

        /// <summary>
        /// A new source clears the cached creator and editor so they are fetched again for the new
        /// data; with setLoaded false the current DataState is kept, so NoData stays NoData.
        /// </summary>
        public void Init(INObject source, bool setLoaded = true)
        {
            _source = source;
            _createdBy = null;
            _modifiedBy = null;
            
            if (setLoaded)
                _dataState = DataState.Loaded;
        }

        internal void SetNoData()
        {
            _dataState = DataState.NoData;
        }

        internal void SetNonExistent()
        {
            _dataState = DataState.NonExistent;
        }

        public Guid Id => _id;

        public DataState DataState => _dataState;

        public ObjectState State => _source.StateInfo.State;

        public SynchronizationState SynchronizationState => _repository.GetSynchronizationState(_id);

        public IObject Parent
        {
            get
            {
                // An empty parent id marks a root object; otherwise the parent is fetched from the
                // repository on every read.
                if (_source.ParentId == Guid.Empty)
                    return null;

                return _repository.GetObject(_source.ParentId);
            }
        }

        public string Author => Creator.ActualName();

        public IEnumerable<KeyValuePair<INAttribute, INUserState>> UserObjectStates => GetUserObjectStates();

        public string Title
        {
            get
            {
                // The checks run in order: forbidden access, then deletion, then a missing title,
                // each giving a bracketed placeholder; any exception yields an empty string
                // instead.
                try
                {
                    var format = "<{0}>";
                    if (AccessCalculator.IsForbidden(Source))
                        return String.Format(format, Resources.AccessDenied);

                    if (Source.IsDeleted())
                        return String.Format(format, Resources.ObjectIsPermanentlyDeleted);

                    // With no type there is no title, so the object gets the no-attribute
                    // placeholder.
                    var title = Type != null ? Source?.GetTitle(Type) : null;
                    if (String.IsNullOrEmpty(title))
                        return String.Format(format, Resources.NoAttributeToDisplay);

                    return title;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                
            }
        }

        public INType Type
        {
            get
            {
                // The empty and deleted cases skip the repository and give the null type, so
                // GetTitle and GetUserObjectStates work with an empty type.
                if (_source == DObject.Null || _source.IsDeleted())
                    return MType.Null;
                return _repository.GetType(_source.TypeId);
            }
        }

        public long LastChange => _source.LastChange;

        /// <summary>
        /// The repository is asked once, and the result is kept until the next Init call.
        /// </summary>
        public INPerson Creator => _createdBy ?? (_createdBy = _repository.GetPerson(_source.CreatorId));

        public bool IsDeleted => _source.IsDeleted();

        public bool IsInRecycleBin => _source.IsInRecycleBin();

        /// <summary>
        /// Date-time attribute values are converted to local time again on every read.
        /// </summary>
        public IReadOnlyDictionary<string, DValue> Attributes => _source.Attributes.FixToLocalDateTimeAttributes();

        public IReadOnlyList<DChild> Children => _source.Children;

        public IReadOnlyList<DRelation> Relations => _source.Relations;

        public INFilesSnapshot ActualFileSnapshot => _source.ActualFileSnapshot;

        public IReadOnlyCollection<INFilesSnapshot> PreviousFileSnapshots => _source.PreviousFileSnapshots;

        public IReadOnlyCollection<Guid> HistoryItems => _source.HistoryItems;

        public IEnumerable<AccessRecord> Access => _source.Access;

        public SecretInfo SecretInfo => _source.SecretInfo;

        public IEnumerable<int> Subscribers => _source.Subscribers;

        public INStateInfo StateInfo => _source.StateInfo;

        public DateTime Created => _source.Created;

        public INPerson ModifiedBy
        {
            get
            {
                // A default ModifiedDate means the object was never edited, so the null person is
                // returned without a lookup or caching.
                if (_source.ModifiedDate == default(DateTime))
                    return DPerson.Null;
                return _modifiedBy ?? (_modifiedBy = _repository.GetPerson(_source.ModifiedBy));
            }
        }

        public DateTime ModifiedDate => _source.ModifiedDate;

        public INObject Source
        {
            get
            {
                // A fresh record holding only the id is built on each call, so callers never
                // receive the shared empty record.
                if (_source == DObject.Null)
                    return new DObject { Id = _id };

                return _source;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public INextTask ToNextTask()
        {
            // The new task gets this object's current source and data state, not the repository's
            // latest copy.
            var nextTask = new PNextTask(_id, _repository, _dispatcher);
            nextTask.Init(_source, _dataState);
            return nextTask;
        }

        private IEnumerable<KeyValuePair<INAttribute, INUserState>> GetUserObjectStates()
        {
            var result = new List<KeyValuePair<INAttribute, INUserState>>();
            // This only guards against the repository returning no type for the type id.
            if (Type == null)
                return result;

            // Only attributes of the user-state kind count, and only when the object holds a Guid
            // value for them whose state is not empty; any other attribute is skipped.
            var values = Type.Attributes.Where(a => a.Type == MAttrType.UserState);
            foreach (var attribute in values)
            {
                if(Attributes.TryGetValue(attribute.Name, out var value))
                {
                    if (value.GuidValue.HasValue)
                    {
                        var state = _repository.GetUserState(value.GuidValue.Value);
                        if(!state.IsEmptyState())
                            result.Add(new KeyValuePair<INAttribute, INUserState>(attribute, state));
                    }
                }
            }
            return result;
        }

        public IProjectionsRepository GetRepository()
        {
            return _repository;
        }
    }
}
