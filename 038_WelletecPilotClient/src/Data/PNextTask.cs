/*
 * Presents a task object from the projections repository as an INextTask, turning its attributes,
 * relations and children into people, organisation units, states, dates and id lists. Init swaps
 * in a new source and clears the cached initiator, executor, their positions and the full org unit
 * list, which the getters then fill lazily from the repository. Until Init is called, the source
 * is the null object. Children, attachments, responsible people, state and dates are recomputed on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Data
{
    internal class PNextTask : PropertyChangedBase, INextTask
    {
        private readonly IProjectionsRepository _repository;

        private INObject _source;
        private DataState _dataState;

        private INPerson _creator,
            _initiator,
            _executor;

        private INOrganisationUnit _initiatorPosition,
            _executorPosition;

        private IEnumerable<INOrganisationUnit> _allOrgUnits;


        public PNextTask(Guid id, IProjectionsRepository repository)
        {
            _repository = repository;
            if (repository == null)
                throw new ArgumentNullException("repository");
            Id = id;
            _source = DObject.Null;
        }

        /// <summary>
        /// Call this whenever the source changes, because the cached people and org units belong to
        /// the previous source and are cleared here so the lazy getters reload them. DataState
        /// defaults to Full.
        /// </summary>
        public void Init(INObject source, DataState dataState = DataState.Full)
        {
            _source = source;
            _dataState = dataState;
            _creator = null;
            _initiator = null;
            _executor = null;

            _initiatorPosition = null;
            _executorPosition = null;

            _allOrgUnits = null;
        }

        /// <summary>
        /// Only the data state changes; the source and the cached values are kept.
        /// </summary>
        internal void SetNoData()
        {
            _dataState = DataState.NoData;
        }

        public Guid Id { get; private set; }

        public Guid ParentId
        {
            get { return _source.ParentId; }
        }

        public INObject Source
        {
            get
            {
                // With no source, returns a new placeholder object on each read that carries only
                // this task's Id.
                if (_source != DObject.Null)
                    return _source;

                INObject o = new DObject() { Id = Id };
                return o;
            }
        }

        public DataState DataState
        {
            get { return _dataState; }
        }

        public SynchronizationState SynchronizationState
        {
            get { return _repository.GetSynchronizationState(Id); }
        }

        public INType Type
        {
            get
            {
                if (_source == DObject.Null)
                    return MType.Null;

                return _repository.GetType(_source.TypeId);
            }
        }

        public DateTime Created
        {
            get { return _source.Created.ToLocalTime(); }
        }

        public INPerson Creator
        {
            // Looked up once per source and kept until the next Init. A null answer from the
            // repository is stored as null, so the repository is asked again on the next read.
            get { return _creator ?? (_creator = _repository.GetPerson(_source.CreatorId)); }
        }

        public IReadOnlyList<INFile> Files
        {
            get { return _source.ActualFileSnapshot.Files; }
        }

        public IReadOnlyList<Guid> HistoryItems
        {
            get { return _source.HistoryItems; }
        }

        public ReadOnlyCollection<Guid> Children
        {
            get
            {
                TasksTypeFilter taskTypeFilter = new TasksTypeFilter(_repository);

                // Lists only the child ids that the task type filter accepts, building a new
                // filter and list on each read.
                return new ReadOnlyCollection<Guid>(_source.Children.Filter(taskTypeFilter).ToList());
            }
        }

        public Guid Chat
        {
            get
            {
                TaskChatTypeFilter chatTypeFilter = new TaskChatTypeFilter(_repository);

                // Returns the first child that the task chat filter accepts, or Guid.Empty when no
                // child passes.
                return _source.Children.Filter(chatTypeFilter).FirstOrDefault();
            }
        }

        public System.Collections.Generic.IReadOnlyDictionary<string, DValue> Attributes
        {
            get { return _source.Attributes.FixToLocalDateTimeAttributes(); }
        }

        public string DisplayTitle
        {
            get
            {
                return _source.GetTitle(Type);
            }
        }

        public INOrganisationUnit InitiatorPosition
        {
            // Takes the first org unit listed in the initiator attribute. When that attribute is
            // missing or empty, this returns the org unit null object and caches nothing, so the
            // lookup repeats on the next read.
            get { return GetOrgUnitFromAttribute("initiator", ref _initiatorPosition) ?? DOrganisationUnit.Null; }
        }

        public INPerson Initiator
        {
            // The person holding the initiator position is cached after the repository first gives
            // a non-null answer.
            get { return GetPersonFromPosition(InitiatorPosition, ref _initiator); }
        }

        public ReadOnlyCollection<Guid> InitiatorAttachments
        {
            get
            {
                return new ReadOnlyCollection<Guid>(
                    _source.Relations.Where(x => x.Type == RelationType.InitiatorAttachment)
                                   .Select(x => x.TargetId)
                                   .ToList()
                    );
            }
        }

        public IEnumerable<INPerson> Responsible
        {
            // Reads the org unit attribute named responsible as declared by the task type and
            // looks up the person for each unit's Person id. The Select is lazy, so the people are
            // looked up again on each enumeration.
            get { return GetAllAttributeOrgUnits("responsible").Select(x => _repository.GetPerson(x.Person)); }
        }

        public ReadOnlyCollection<Guid> Attachments
        {
            get
            {
                return new ReadOnlyCollection<Guid>(
                    _source.Relations.Where(x => x.Type == RelationType.OrdinaryAttachment)
                                   .Select(x => x.TargetId)
                                   .ToList()
                    );
            }
        }

        public INOrganisationUnit ExecutorPosition
        {
            get { return GetOrgUnitFromAttribute("executor", ref _executorPosition) ?? DOrganisationUnit.Null; }
        }

        public INPerson Executor
        {
            get { return GetPersonFromPosition(ExecutorPosition, ref _executor); }
        }

        public ReadOnlyCollection<Guid> ExecutorAttachments
        {
            get
            {
                return new ReadOnlyCollection<Guid>(
                    _source.Relations.Where(x => x.Type == RelationType.ExecutorAttachment)
                                   .Select(x => x.TargetId)
                                   .ToList()
                    );
            }
        }

        public IEnumerable<INOrganisationUnit> AllOrgUnitsPositions { get { return GetAllOrgUnits(ref _allOrgUnits); } }

        public int StageOrder
        {
            get
            {
                DValue val;
                // A missing order attribute gives stage 0. Otherwise, whatever the value's
                // ToString returns is parsed as an integer, and int.Parse throws FormatException
                // on non-integer text.
                if (!_source.Attributes.TryGetValue("order", out val))
                    return 0;
                return int.Parse(val.ToString());
            }
        }

        /// <summary>
        /// A missing deadline or assignment date comes back as DateTime.MaxValue rather than null,
        /// so it sorts after every real date.
        /// </summary>
        public DateTime DeadlineDate { get { return GetDateTimeFromAttribute("deadlineDate", DateTime.MaxValue); } }

        public DateTime DateOfAssignment { get { return GetDateTimeFromAttribute("dateOfAssignment", DateTime.MaxValue); } }

        public DateTime? DateOfCompletion { get { return GetDateTimeFromAttribute("dateOfCompletion"); } }

        public DateTime? DateOfRevocation { get { return GetDateTimeFromAttribute("dateOfRevocation"); } }

        /// <summary>
        /// Caches through the caller's variable: a non-null value is returned as is, and otherwise
        /// the source's org units are read and stored back into that variable.
        /// </summary>
        public IEnumerable<INOrganisationUnit> GetAllOrgUnits(ref IEnumerable<INOrganisationUnit> allOrgUnits)
        {
            if (allOrgUnits != null)
                return allOrgUnits;

            allOrgUnits = _source.GetAllOrgUnits(_repository);

            return allOrgUnits;
        }

        public IEnumerable<INOrganisationUnit> GetAllAttributeOrgUnits(string name)
        {
            // If the type declares no org unit attribute with this name, the result is empty, even
            // when the source holds a value under that name.
            var attr = Type.Attributes.FirstOrDefault(x => x.Type == MAttrType.Orgunit && x.Name == name);

            var res = new HashSet<INOrganisationUnit>();
            if (attr == null)
                return res;

            DValue val;
            if (_source.Attributes.TryGetValue(attr.Name, out val) && val.ArrayIntValue != null)
                foreach (var x1 in val.ArrayIntValue.Select(x => _repository.GetOrganisationUnit(x)))
                    res.Add(x1);

            return res;
        }

        public IEnumerable<string> Tags
        {
            get
            {
                DValue val;
                // Tags live under a fixed attribute key. A missing attribute, or one without a
                // string array, gives an empty array, never null.
                if (!_source.Attributes.TryGetValue("Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243", out val))
                    return new string[] { };

                return val.ArrayValue ?? new string[] { };
            }
        }

        public bool IsRevoked
        {
            get
            {
                // True only when the state resolves to the system revoked state; a null state
                // gives false.
                return UserState != null && UserState.Id.Equals(SystemStates.TASK_REVOKED_STATE_ID);
            }
        }

        public INUserState UserState
        {
            get
            {
                DValue val;
                // A missing state attribute, or one without a Guid, falls back to the system none
                // state, so the repository is always asked for some state.
                return _source.Attributes.TryGetValue("state", out val)
                        ? _repository.GetUserState(val.GuidValue.HasValue ? val.GuidValue.Value : SystemStates.NONE_STATE_ID)
                        : _repository.GetUserState(SystemStates.NONE_STATE_ID);
            }
        }

        private IEnumerable<INOrganisationUnit> GetOrgUnitsListFromAttribute(string attrName, ref IEnumerable<INOrganisationUnit> orgUnitListVar)
        {
            // Returns the cached list if it is set. Otherwise, maps each int in the attribute's
            // array to an org unit and stores the resulting array, using an empty array when the
            // attribute or its int array is missing.
            return orgUnitListVar ?? (orgUnitListVar = _source.Attributes.TryGetValue(attrName, out var val) ?
                (val.ArrayIntValue?.Select(x => _repository.GetOrganisationUnit(x)).ToArray()) ?? Array.Empty<INOrganisationUnit>()
            : Array.Empty<INOrganisationUnit>());
        }

        private IEnumerable<INPerson> GetPersonsListFromOrgUnitsList(IEnumerable<INOrganisationUnit> orgUnitsList, ref IEnumerable<INPerson> personsListVar)
        {
            if (personsListVar != null)
                return personsListVar;

            personsListVar = orgUnitsList.Select(x => _repository.GetPersonOnOrganisationUnit(x.Id)).ToArray();

            return personsListVar;
        }

        private INOrganisationUnit GetOrgUnitFromAttribute(string attrName, ref INOrganisationUnit orgUnitVar)
        {
            if (orgUnitVar != null)
                return orgUnitVar;

            IEnumerable<INOrganisationUnit> orgUnitsList = null;
            // The list cache here is a local, so the attribute is re-read on each call until
            // orgUnitVar holds a non-null unit.
            orgUnitsList = GetOrgUnitsListFromAttribute(attrName, ref orgUnitsList);

            orgUnitVar = orgUnitsList?.FirstOrDefault();
            return orgUnitVar;
        }

        private INPerson GetPersonFromPosition(INOrganisationUnit position, ref INPerson personVar)
        {
            return personVar ?? (personVar = position != null ? _repository.GetPersonOnOrganisationUnit(position.Id) : null);
        }

        private DateTime? GetDateTimeFromAttribute(string attrName)
        {
            if (!_source.Attributes.TryGetValue(attrName, out var res))
                return null;

            var dt = res.DateValue;
            return dt.HasValue ? dt.Value.ToLocalTime() : (DateTime?)null;
        }

        private DateTime GetDateTimeFromAttribute(string attrName, DateTime @default)
        {
            var val = GetDateTimeFromAttribute(attrName);
            return val ?? @default;
        }

    }
}
