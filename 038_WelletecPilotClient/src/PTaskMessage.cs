/*
 * Presents a task message stored in the projections repository as an ITaskMessage, reading its id,
 * author, text, date, attachments and sync state from a source object. An instance is created with
 * only an id and starts on the DObject.Null placeholder; Init later supplies the loaded object and
 * marks it Loaded, while SetNoData marks a load that found nothing. Author is looked up once per
 * source and cached, whereas SynchronizationState asks the repository on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public class PTaskMessage : PropertyChangedBase, ITaskMessage
    {
        private readonly Guid _id;
        private readonly IProjectionsRepository _repository;
        /// <summary>
        /// Holds DObject.Null until Init; Text returns null while it does, but the other members
        /// read the placeholder directly.
        /// </summary>
        private INObject _source;
        /// <summary>
        /// Cached author, fetched from the repository by the source's CreatorId on the first Author
        /// read; Init clears it so a new source gets its own author.
        /// </summary>
        private INPerson _person;
        /// <summary>
        /// Loaded after Init, NoData after SetNoData; before either, the enum's default value.
        /// </summary>
        private DataState _dataState;

        public PTaskMessage(Guid id, IProjectionsRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }
            _id = id;
            _repository = repository;
            _source = DObject.Null;
        }

        public void Init(INObject source)
        {
            _source = source;
            _dataState = DataState.Loaded;
            _person = null;
            /* Reset Author */
            _person = null;
        }

        internal void SetNoData()
        {
            _dataState = DataState.NoData;
        }

        #region Implementation of ITaskMessage

        /// <summary>
        ///     Id сообщения
        /// </summary>
        public Guid Id => _id;

        /// <summary>
        ///     Автор сообщения
        /// </summary>
        public INPerson Author => _person ?? (_person = _repository.GetPerson(_source.CreatorId));

        /// <summary>
        ///     Текст сообщения
        /// </summary>
        public string Text => _source == DObject.Null ? null : (string)_source.Attributes["Task_message_text 05DD1EC5-6BC6-4901-B008-B1B648EC6ACD"];

        /// <summary>
        ///     Дата сообщения
        /// </summary>
        public DateTime Created => _source.Created.ToLocalTime();

        /// <summary>
        ///     Вложения в сообщение
        /// </summary>
        public IEnumerable<Guid> Attachments
        {
            // Only message attachment relations count as attachments. Deferred LINQ means the
            // relations are read again on each enumeration.
            get { return _source.Relations.Where(x => x.Type == RelationType.MessageAttachments).Select(x => x.TargetId); }
        }

        public DataState DataState => _dataState;

        /// <summary>
        /// Not cached: each read asks the repository, so the value can change without Init being
        /// called.
        /// </summary>
        public SynchronizationState SynchronizationState => _repository.GetSynchronizationState(_id);

        #endregion
    }
}
