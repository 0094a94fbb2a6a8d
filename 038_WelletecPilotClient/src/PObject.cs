/*
 * Presents an object snapshot as an IObject backed by a projections repository. The wrapped source
 * supplies attributes, children, files and state, while parent, type, synchronization state and
 * user states are looked up in the repository on each read. Until Init supplies a source, the
 * object holds an empty placeholder, so Type returns a null type and Source returns a fresh object
 * carrying only the id. The data state is set separately by Init or by SetNoData and
 * SetNonExistent, and only the creator lookup is cached.
 */
using Welletec.Pilot.ProjectionsRepository;
namespace Welletec.Pilot.Client
{
    using ClientCore;
    using DataClasses;
    using LocalStorage;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Data;
    using Properties;
    using VisualElements.Tools;

    internal class PObject : PropertyChangedBase, IObject
    {
        private readonly IProjectionsRepository _repository;
        private readonly Guid _id;
        private INObject _source;
        private DataState _dataState;
        private INPerson _person;

        public PObject( Guid id, IProjectionsRepository repository )
        {
            if ( repository == null )
            {
                throw new ArgumentNullException( nameof( repository ) );
            }

            _repository = repository;
            _id = id;
            _source = DObject.Null;
        }

        /// <summary>
        /// With setLoaded false, the source is replaced but the previous data state is kept; the
        /// cached creator is cleared in both cases so it is looked up again for the new source.
        /// </summary>
        public void Init( INObject source, bool setLoaded = true )
        {
            _source = source;
            _person = null;

            if ( setLoaded )
            {
                _dataState = DataState.LoadedDto;
            }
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

        public SynchronizationState SynchronizationState
        {
            get { return _repository.GetSynchronizationState( _id ); }
        }

        /// <summary>
        /// An empty ParentId means no parent and gives null instead of a repository lookup.
        /// </summary>
        public IObject Parent
        {
            get
            {
                if ( _source.ParentId == Guid.Empty )
                {
                    return null;
                }

                return _repository.GetObject( _source.ParentId );
            }
        }

        public string Author
        {
            get { return Creator.ActualName(); }
        }

        public IEnumerable<KeyValuePair<INAttribute, INUserState>> UserObjectStates
        {
            get { return GetUserObjectStates(); }
        }

        /// <summary>
        /// Forbidden objects show the access-denied text in angle brackets, objects with no
        /// displayable title show the no-attribute text the same way, and any exception while
        /// building the title yields an empty string.
        /// </summary>
        public  string Title
        {
            get
            {
                try
                {
                    const string prefix = "<{0}>";
                    if ( Source.IsForbidden() )
                        return string.Format( prefix, Resources.AccessDenied );

                    var title = Source.GetTitle( Type );
                    if ( string.IsNullOrEmpty( title ) )
                        return string.Format( prefix, Resources.NoAttributeToDisplay );
                    return title;
                }
                catch ( Exception )
                {
                    return string.Empty;
                }
            }
        }

        public INType Type => (_source == DObject.Null) ? MType.Null : _repository.GetType( _source.TypeId );

        public long LastChange => _source.LastChange;

        /// <summary>
        /// The person is fetched once and kept until the next Init; a null result from the
        /// repository is not cached and is looked up again on the next read.
        /// </summary>
        public INPerson Creator => _person ?? ( _person = _repository.GetPerson( _source.CreatorId ) );

        public bool IsDeleted => _source.IsDeleted();
        public bool IsInRecycleBin => _source.IsInRecycleBin();
        /// <summary>
        /// Converted by FixToLocalDateTimeAttributes on every read rather than cached.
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

        public INObject Source => _source == DObject.Null ? new DObject { Id = _id } : _source;

        /// <summary>
        /// The task wrapper is built first and returned when the object is a task or its source is
        /// forbidden; any other object causes an InvalidCastException.
        /// </summary>
        public ITask ToTask()
        {
            var pObject = new PTask( _id, _repository );
            pObject.Init( _source, _dataState );

            if ( this.IsTask() )
            {
                return pObject;
            }

            if ( !_source.IsForbidden() )
            {
                throw new InvalidCastException( "Forbidden" );
            }

            return pObject;
        }

        public INextTask ToNextTask()
        {
            var pObject = new PNextTask( _id, _repository );
            pObject.Init( _source, _dataState );

            return pObject;
        }

        /// <summary>
        /// For each object-type attribute of the type whose value holds a Guid, collects the user
        /// state that Guid resolves to; attributes missing from Attributes, values without a Guid,
        /// and Guids resolving to an empty state are skipped.
        /// </summary>
        private IEnumerable<KeyValuePair<INAttribute, INUserState>> GetUserObjectStates()
        {
            var result = new List<KeyValuePair<INAttribute, INUserState>>();
            if (Type == null)
                return result;
            var attributes = Type.Attributes.Where(a => a.Type == MAttrType.attrObject).ToArray();
            foreach (var attribute in attributes)
            {
                DValue value;
                if ( !Attributes.TryGetValue( attribute.Name, out value ) )
                {
                    continue;
                }
                if (!value.GuidValue.HasValue)
                    continue;
                var state = _repository.GetUserState(value.GuidValue.Value);
                if ( state.IsEmptyState() )
                {
                    continue;
                }
                result.Add( new KeyValuePair<INAttribute, INUserState>( attribute, state ) );
            }
            return result;
        }

        public IProjectionsRepository GetRepository()
        {
            return _repository;
        }
    }
}
