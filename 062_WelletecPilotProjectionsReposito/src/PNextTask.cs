/*
 * Presents a stored task object as an INextTask. A PNextTask is created with an id, Init then
 * supplies the object and a data state, and the properties read the object's attributes, relations
 * and children on demand. The positions and persons behind the initiator and executor, the creator
 * and the full org unit list are resolved through the repository and kept in fields until the next
 * Init clears them. Positions come from integer org unit ids in attributes, and a position's
 * person is its main holder. Date attributes are shown in local time, and missing values fall back
 * to Null objects, empty collections or defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ClientCore.Extensions;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class PNextTask : INotifyPropertyChanged, INextTask
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private INObject _source;
        private DataState _dataState;

        /// <summary>
        /// Lazily filled lookups. Null means not yet resolved, so a lookup that returns null is
        /// repeated on every read.
        /// </summary>
        private INPerson _creator;
        private INPerson _initiator;
        private INOrganisationUnit _initiatorPosition;
        private INPerson _executor;
        private INOrganisationUnit _executorPosition;
        private IEnumerable<INOrganisationUnit> _allOrgUnits;

        public PNextTask(Guid id, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            // A null repository is rejected at once. A null dispatcher is accepted and only passed
            // on to the child filters.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _dispatcher = dispatcher;
            Id = id;
            // Until Init runs, Type reports MType.Null and Source hands out a bare object carrying
            // only this id.
            _source = DObject.Null;
        }

        /// <summary>
        /// Replaces the source and clears every cached person, position and org unit list, so they
        /// are read again from the new object.
        /// </summary>
        public void Init(INObject source, DataState dataState = DataState.Loaded)
        {
            _source = source;
            _dataState = dataState;
            _creator = null;
            _initiator = null;
            _initiatorPosition = null;
            _executor = null;
            _executorPosition = null;
            _allOrgUnits = null;
        }

        /// <summary>
        /// Only the data state changes. The previous source and cached values stay readable.
        /// </summary>
        internal void SetNoData()
        {
            _dataState = DataState.NoData;
        }

        public Guid Id { get; }

        public Guid ParentId
        {
            get { return _source.ParentId; }
        }

        public INObject Source
        {
            get { return _source != DObject.Null ? _source : new DObject { Id = Id }; }
        }

        public DataState DataState
        {
            get { return _dataState; }
        }

        public SynchronizationState SynchronizationState
        {
            // Asked of the repository on every read rather than kept with the task.
            get { return _repository.GetSynchronizationState(Id); }
        }
        
        public INType Type
        {
            get { return _source == DObject.Null ? MType.Null : _repository.GetType(_source.TypeId); }
        }

        public DateTime Created
        {
            get { return _source.Created.ToLocalTime(); }
        }

        public INPerson Creator
        {
            get { return _creator ?? (_creator = _repository.GetPerson(_source.CreatorId)); }
        }

        public IReadOnlyList<INFile> Files => _source.ActualFileSnapshot.Files;

        public IReadOnlyList<Guid> HistoryItems => _source.HistoryItems;

        public ReadOnlyCollection<Guid> Children
        {
            get
            {
                // A new filter is built on each read and keeps only the children it accepts. The
                // returned list is a snapshot.
                var filter = new TasksTypeFilter(_repository, _dispatcher);
                return new ReadOnlyCollection<Guid>(_source.Children.Filter(filter).ToList());
            }
        }

        public Guid Chat
        {
            get
            {
                var filter = new TaskChatTypeFilter(_repository, _dispatcher);
                // First child that passes the chat filter, or Guid.Empty when there is none.
                return _source.Children.Filter(filter).FirstOrDefault();
            }
        }

        public IReadOnlyDictionary<string, DValue> Attributes
        {
            get { return _source.Attributes.FixToLocalDateTimeAttributes(); }
        }

        public string DisplayTitle
        {
            get { return _source.GetTitle(Type); }
        }

        public INOrganisationUnit InitiatorPosition
        {
            // Falls back to DOrganisationUnit.Null when the initiator attribute has no org unit.
            // Initiator then looks up the main person for that Null unit's id.
            get { return GetOrgUnitFromAttribute("initiator", ref _initiatorPosition) ?? DOrganisationUnit.Null; }
        }

        public INPerson Initiator
        {
            get { return GetPersonFromPosition(InitiatorPosition, ref _initiator); }
        }

        public ReadOnlyCollection<Guid> InitiatorAttachments
        {
            get
            {
                return new ReadOnlyCollection<Guid>(_source.Relations
                    .Where(x => x.Type == RelationType.TaskInitiatorAttachments).Select(x => x.TargetId).ToList());
            }
        }

        public IEnumerable<INPerson> Responsible
        {
            get
            {
                // Each org unit from the responsible attribute is mapped to the person its Person
                // id refers to. The units come from a set, so the order is not fixed.
                return GetAllAttributeOrgUnits("responsible")
                    .Select(x => _repository.GetPerson(x.Person));
            }
        }

        public ReadOnlyCollection<Guid> Attachments
        {
            get
            {
                return new ReadOnlyCollection<Guid>(_source.Relations
                    .Where(x => x.Type == RelationType.TaskAttachments).Select(x => x.TargetId).ToList());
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
                return new ReadOnlyCollection<Guid>(_source.Relations
                    .Where(x => x.Type == RelationType.TaskExecutorAttachments).Select(x => x.TargetId).ToList());
            }
        }

        public IEnumerable<INOrganisationUnit> AllOrgUnitsPositions
        {
            get { return GetAllOrgUnits(ref _allOrgUnits); }
        }

        public int StageOrder
        {
            get
            {
                // A missing order attribute gives 0. Otherwise the value's text is parsed with the
                // invariant culture, and int.Parse throws if the text is not a whole number.
                if (!_source.Attributes.TryGetValue("order", out var order))
                    return 0;

                return int.Parse(order.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public DateTime DeadlineDate
        {
            // A missing attribute or an empty date both give DateTime.MaxValue.
            get { return GetDateTimeFromAttribute("deadlineDate", DateTime.MaxValue); }
        }

        public DateTime DateOfAssignment
        {
            get { return GetDateTimeFromAttribute("dateOfAssignment", DateTime.MaxValue); }
        }

        public DateTime? DateOfCompletion
        {
            get { return GetDateTimeFromAttribute("dateOfCompletion"); }
        }

        public DateTime? DateOfRevocation
        {
            get { return GetDateTimeFromAttribute("dateOfRevocation"); }
        }

        /// <summary>
        /// Returns the caller's field when it is already set. Otherwise it computes the list
        /// through the extension method and stores it back through the ref parameter.
        /// </summary>
        public IEnumerable<INOrganisationUnit> GetAllOrgUnits(
            ref IEnumerable<INOrganisationUnit> allOrgUnits)
        {
            if (allOrgUnits != null) return allOrgUnits;

            allOrgUnits = _source.GetAllOrgUnits(_repository);

            return allOrgUnits;
        }

        public IEnumerable<INOrganisationUnit> GetAllAttributeOrgUnits(string name)
        {
            // Only an attribute that the task type declares as OrgUnit with exactly this name is
            // read. If the type lacks it, or the object has no integer array for it, an empty set
            // is returned.
            var orgUnitsAttr = Type.Attributes.FirstOrDefault(x => x.Type == MAttrType.OrgUnit && x.Name == name);
            HashSet<INOrganisationUnit> orgUnitsValue = new HashSet<INOrganisationUnit>();

            if (orgUnitsAttr == null)
                return orgUnitsValue;

            if (_source.Attributes.TryGetValue(orgUnitsAttr.Name, out DValue value) && value.ArrayIntValue != null)
            {
                foreach (var orgUnit in value.ArrayIntValue.Select(x => _repository.GetOrganisationUnit(x)))
                    orgUnitsValue.Add(orgUnit);
            }

            return orgUnitsValue;
        }

        public IEnumerable<string> Tags
        {
            get
            {
                // A missing attribute or a null string array both yield an empty array.
                if (!_source.Attributes.TryGetValue("Tags_BCA19031-E5A1-49D3-A55F-47B30A8F7243", out var value))
                    return new string[0];

                return value.ArrayValue ?? new string[0];
            }
        }

        public bool IsRevoked
        {
            get
            {
                // A task with no resolved user state is not revoked. Otherwise only the revoked
                // system state id counts.
                if (UserState == null)
                    return false;

                return UserState.Id.Equals(SystemStates.TASK_REVOKED_STATE_ID);
            }
        }

        public INUserState UserState
        {
            get
            {
                // The state attribute's Guid selects the user state. If the attribute is missing
                // or holds no Guid, the none state is requested instead.
                if(_source.Attributes.TryGetValue("state", out var value))
                    return _repository.GetUserState(value.GuidValue ?? SystemStates.NONE_STATE_ID);
                else return _repository.GetUserState(SystemStates.NONE_STATE_ID);
            }
        }

        private IEnumerable<INOrganisationUnit> GetOrgUnitsListFromAttribute(string attrName, ref IEnumerable<INOrganisationUnit> orgUnitListVar)
        {
            // The list is stored in the referenced variable on the first call. A present attribute
            // without an integer array gives an empty array, the same as a missing attribute.
            return orgUnitListVar ??
                   (orgUnitListVar = _source.Attributes.TryGetValue(attrName, out var value)
                       ? value.ArrayIntValue?.Select(x => _repository.GetOrganisationUnit(x)).ToArray() ??
                         Array.Empty<INOrganisationUnit>()
                       : Array.Empty<INOrganisationUnit>());
        }

        private INOrganisationUnit GetOrgUnitFromAttribute(string attrName, ref INOrganisationUnit orgUnitVar)
        {
            if (orgUnitVar != null)
                return orgUnitVar;

            // A fresh local variable is passed, so the list itself is not kept. Only its first
            // element is cached in orgUnitVar, and that is null when the list is empty.
            IEnumerable<INOrganisationUnit> orgUnitsList = null;
            orgUnitsList = GetOrgUnitsListFromAttribute(attrName, ref orgUnitsList);
            orgUnitVar = orgUnitsList.FirstOrDefault();
            return orgUnitVar;
        }

        private INPerson GetPersonFromPosition(INOrganisationUnit position, ref INPerson personVar)
        {
            // Looks up the main holder of the position and caches that person. A null position
            // gives null, which is not cached.
            return personVar ?? (personVar = position != null? _repository.GetPersonOnOrganisationUnit(position.Id, PersonOnPositionKind.Main): null);
        }

        private DateTime? GetDateTimeFromAttribute(string attrName)
        {
            if (!_source.Attributes.TryGetValue(attrName, out var dateValue))
                return null;

            // A present attribute without a date value gives null. A stored date is converted to
            // local time.
            return dateValue.DateValue?.ToLocalTime();
        }

        private DateTime GetDateTimeFromAttribute(string attrName, DateTime @default)
        {
            return GetDateTimeFromAttribute(attrName) ?? @default;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
