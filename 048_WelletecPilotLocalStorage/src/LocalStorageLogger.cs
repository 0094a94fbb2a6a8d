/*
 * Wraps another ILocalStorage and passes each call except Dispose straight to it, adding a log4net
 * debug message to each one. Methods whose message reports on the result call the wrapped storage
 * first and then log. Where that result may be null they log a separate "not in the local cache"
 * message. The other methods log first and then forward, so their message is written even if the
 * inner call throws. The only state is the wrapped storage and the logger, both set once in the
 * constructor. Many messages count a sequence with LINQ Count(), which walks the sequence unless
 * it is a collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Decorator over ILocalStorage: it returns the wrapped storage's results as they are and
    /// changes no data.
    /// </summary>
    class LocalStorageLogger : ILocalStorage
    {

        /// <summary>
        /// Every call is forwarded to this instance; the constructor refuses null, so it is never
        /// null afterwards.
        /// </summary>
        private readonly ILocalStorage _localStorage;
        private readonly ILog _logger; 
         
        /// <summary>
        /// Takes the storage to wrap; a null argument throws ArgumentNullException at once rather
        /// than failing on the first forwarded call.
        /// </summary>
        public LocalStorageLogger(ILocalStorage localStorage)
        {
            if (localStorage == null) throw new ArgumentNullException("localStorage");
            _localStorage = localStorage;
            // The logger is requested for the LocalStorage type, not this class, so these messages
            // appear under that type's logger name and follow its log4net level settings.
            _logger = LogManager.GetLogger(typeof(LocalStorage));
        }

        /// <summary>
        /// Returns whatever the wrapped storage returns, including null; only non-null metadata has
        /// its version and type count logged.
        /// </summary>
        public NMetadata LoadMetadata()
        {
            var metadata = _localStorage.LoadMetadata();

            // Metadata.Types is read only after the null check, so a missing cache entry does not
            // throw here.
            if(metadata !=null)
                _logger.DebugFormat("Запрошены метаданные версии {0}. Количество типов {1}", metadata.Version, metadata.Types.Count);

            else
                _logger.DebugFormat("Метаданных нет в локальном кеше");

            return metadata;
        }

        /// <summary>
        /// The message reads metadata.Version before forwarding, so a null argument throws
        /// NullReferenceException here and never reaches the wrapped storage.
        /// </summary>
        public void UpdateMetadata(NMetadata metadata)
        {
            _logger.DebugFormat("Обновление метаданных версии {0}", metadata.Version);
            _localStorage.UpdateMetadata(metadata);
        }

        public NObject LoadObject(Guid id)
        {
            var obj = _localStorage.LoadObject(id);
            // Logs both the requested id and the id of the returned object, which makes any
            // difference between them visible in the log.
            if (obj != null)
                _logger.DebugFormat("Запрошен объект {0}. Получен {1} объект", id, obj.Id);

            else
                _logger.DebugFormat("Запрошен объект {0}. Объекта нет в локальном кеше", id);

            return obj;
        }

        /// <summary>
        /// Logs only the requested limit and offset, not how many objects came back, so the
        /// returned sequence is not enumerated here.
        /// </summary>
        public IEnumerable<NObject> LoadObjects(int limit, int offset)
        {
            var objects = _localStorage.LoadObjects(limit, offset);
            _logger.DebugFormat("Запрошена пачка объектов размером {0} с отступом {1}", limit, offset);
            return objects;
        }

        public IEnumerable<Guid> GetAllObjectsGuids()
        {
            var objects = _localStorage.GetAllObjectsGuids();
            // Count() runs on the returned sequence before the caller gets it, so a lazily built
            // sequence is enumerated once here and again by the caller. A null result throws here,
            // since there is no null check.
            _logger.DebugFormat("Запрошены все объекты. Получены {0} объектов", objects.Count());
            return objects;
        }

        /// <summary>
        /// Reads obj.Id for the message before forwarding, so a null object throws before the
        /// wrapped storage sees it.
        /// </summary>
        public void UpdateObject(NObject obj)
        {
            _logger.DebugFormat("Обновление объекта {0}", obj.Id);
            _localStorage.UpdateObject(obj);
        }

        public IEnumerable<NChangeset> LoadChangesets()
        {
            var changeset = _localStorage.LoadChangesets();
            // The count is taken only after the null check; a null result is returned to the
            // caller unchanged.
            if (changeset != null)
                _logger.DebugFormat("Запрошены изменения. Получено изменений {0}", changeset.Count());

            else
                _logger.DebugFormat("Запрошены изменения. Изменений нет в локальном кеше");

            return changeset;
        }

        /// <summary>
        /// Changesets are added by object but removed by a long id; both are logged using that id.
        /// </summary>
        public void AddChangeset(NChangeset changeset)
        {
            _logger.DebugFormat("Запрос на добавление изменения {0}", changeset.Id);
            _localStorage.AddChangeset(changeset);
        }

        public void RemoveChangeset(long id)
        {
            _logger.DebugFormat("Запрос на удаление изменения {0}", id);
            _localStorage.RemoveChangeset(id);
        }

        public IEnumerable<NChangesetData> LoadLocalChangesets()
        {
            var changeset = _localStorage.LoadLocalChangesets();
            // Same pattern as LoadChangesets: counted when present, null passed through.
            if (changeset != null)
                _logger.DebugFormat("Запрошены локальные изменения. Получено изменений {0}", changeset.Count());

            else
                _logger.DebugFormat("Запрошены локальные изменения. Изменений нет в локальном кеше");

            return changeset;
        }

        public void AddLocalChangeset(NChangesetData changeset)
        {
            _logger.DebugFormat("Запрос на добавление локальных изменений {0}", changeset.Identity);
            _localStorage.AddLocalChangeset(changeset);
        }

        /// <summary>
        /// Local changesets are keyed by their Identity Guid, which is the value
        /// RemoveLocalChangeset takes.
        /// </summary>
        public void UpdateLocalChangeset(NChangesetData changeset)
        {
            _logger.DebugFormat("Запрос на обновление локальных изменений {0}", changeset.Identity);
            _localStorage.UpdateLocalChangeset(changeset);
        }

        public void RemoveLocalChangeset(Guid identity)
        {
            _logger.DebugFormat("Запрос на удаление локальных изменений {0}", identity);
            _localStorage.RemoveLocalChangeset(identity);
        }

        public void UpdatePeople(IEnumerable<NPerson> people)
        {
            // Counts people before forwarding; a one-pass sequence would already be used up when
            // the wrapped storage reads it.
            _logger.DebugFormat("Запрос на обновление пользователей {0}", people.Count());
            _localStorage.UpdatePeople(people);
        }

        public IEnumerable<NPerson> LoadPeople()
        {
            var people = _localStorage.LoadPeople();
            if (people != null)
                _logger.DebugFormat("Запрос пользователей. Получено {0} пользователей", people.Count());

            else
                _logger.DebugFormat("Запрос пользователей. Пользователей нет в локальном кеше");
            
            return people;
        }

        public NPerson CurrentPerson()
        {
            var person = _localStorage.CurrentPerson();

            // Only the person's id is logged when one is found.
            if(person !=null)
                _logger.DebugFormat("Запрошен текущий пользователь. Получен id пользоватя {0}", person.Id);

            else
                _logger.DebugFormat("Запрошен текущий пользователь. Пользователя нет в локальном кеше");

            return person;
        }

        public void SetCurrentPerson(NPerson person)
        {
            // The person passed in is not logged, and null is forwarded unchanged.
            _logger.DebugFormat("Запрос на установку текущго пользователя");
            _localStorage.SetCurrentPerson(person);
        }

        public IEnumerable<NOrganisationUnit> LoadOrganisationUnits()
        {
            var orgstructures = _localStorage.LoadOrganisationUnits();
            if (orgstructures != null)
                _logger.DebugFormat("Запрос оргструктуры. Получено {0} элементов", orgstructures.Count());

            else
                _logger.DebugFormat("Запрос оргструктуры. Элементов нет в локальном кеше");

            return orgstructures;
        }

        public void UpdateOrganisationUnits(IEnumerable<NOrganisationUnit> organisationUnits)
        {
            // Same as UpdatePeople: the sequence is counted here before the wrapped storage
            // enumerates it.
            _logger.DebugFormat("Запрос на обновление оргструктуры {0}", organisationUnits.Count());
            _localStorage.UpdateOrganisationUnits(organisationUnits);
        }

        public IEnumerable<NNotification> GetAllNotifications()
        {
            var notifications = _localStorage.GetAllNotifications();
            if (notifications != null)
                _logger.DebugFormat("Запрос загрузки уведомлений. Получено {0} элементов", notifications.Count());

            else
                _logger.DebugFormat("Запрос загрузки уведомлений. Элементов нет в локальном кеше");

            return notifications;
        }

        public void AddNotifications(IEnumerable<NNotification> notifications)
        {
            // Logged as already added, but the message is written before the wrapped storage is
            // called.
            _logger.DebugFormat("Добавлено уведомлений {0}", notifications.Count());
            _localStorage.AddNotifications(notifications);
        }

        public void DeleteNotifications(IEnumerable<Guid> ids)
        {
            // Logs how many ids were passed, not how many notifications were actually removed.
            _logger.DebugFormat("Удалено уведомление {0}", ids.Count());
            _localStorage.DeleteNotifications(ids);
        }

        public void DeleteAllNotifications()
        {
            _logger.DebugFormat("Удалены все уведомления");
            _localStorage.DeleteAllNotifications();
        }

        /// <summary>
        /// Settings methods log a fixed message and include neither the user key nor any values.
        /// </summary>
        public IEnumerable<string> GetSettingsUserKeys()
        {
            _logger.DebugFormat("Получение ключей настроек");
            return _localStorage.GetSettingsUserKeys();
        }

        public NSettingsCollection GetSettings(string userKey)
        {
            _logger.DebugFormat("Запрос на получение настроек");
            return _localStorage.GetSettings(userKey);
        }

        public void UpdateSettings(string userKey, NSettingsCollection settings)
        {
            _logger.DebugFormat("Обновлены настройки");
            _localStorage.UpdateSettings(userKey, settings);
        }

        public void AddLocalSettingsChange(NSettingsChange change)
        {
            _logger.DebugFormat("Добавлено изменение настроек");
            _localStorage.AddLocalSettingsChange(change);
        }

        public void RemoveLocalSettingsChange(NSettingsChange change)
        {
            _logger.DebugFormat("Удалено изменение настроек");
            _localStorage.RemoveLocalSettingsChange(change);
        }

        public IEnumerable<NSettingsChange> LoadLocalSettingsChanges()
        {
            _logger.DebugFormat("Загрузка локальных изменений настроек");
            return _localStorage.LoadLocalSettingsChanges();
        }

        /// <summary>
        /// The annotation id is put into the message as a format argument, as in the other
        /// annotation methods.
        /// </summary>
        public void DeleteAnnotationReadHistory(Guid annotationId)
        {
            _logger.DebugFormat("Удаление истории переписки для аннотации {0}", annotationId); 
            _localStorage.DeleteAnnotationReadHistory(annotationId);
        }

        public void UpdateAnnotationReadHistory(NAnnotationReadHistory annotationReadHistory)
        {
            _logger.DebugFormat("Обновление истории переписки для аннотации {0}", annotationReadHistory.AnnotationId);
            _localStorage.UpdateAnnotationReadHistory(annotationReadHistory);
        }

        public IEnumerable<Guid> SelectAnnotationReadHistory(Guid annotationId)
        {
            // Here the id is joined into the format text itself instead of being passed as an
            // argument.
            _logger.DebugFormat("Получение истории переписки для аннотации с id: " + annotationId);
            return _localStorage.SelectAnnotationReadHistory(annotationId);
        }

        public void AddOpenedProject(Guid id)
        {
            _logger.DebugFormat("Открыт проект {0}", id);
            _localStorage.AddOpenedProject(id);
        }

        public void RemoveOpenedProject(Guid id)
        {
            _logger.DebugFormat("Закрыт проект {0}", id);
            _localStorage.RemoveOpenedProject(id);
        }

        public IEnumerable<Guid> GetOpenedProjects()
        {
            _logger.DebugFormat("Получение списка открытых проектов");
            return _localStorage.GetOpenedProjects();
        }

        /// <summary>
        /// The awaiting-for-commit methods log each object id and leave any duplicate handling to
        /// the wrapped storage.
        /// </summary>
        public void AddAwaitingForCommit(Guid objId)
        {
            _logger.DebugFormat("Добавлен ожидающий коммита объект {0}", objId);
            _localStorage.AddAwaitingForCommit(objId);
        }

        public void RemoveAwaitingForCommit(Guid objId)
        {
            _logger.DebugFormat("Удален ожидающий коммита объект {0}", objId);
            _localStorage.RemoveAwaitingForCommit(objId);
        }

        public IEnumerable<Guid> GetAllAwaitingForCommit()
        {
            _logger.DebugFormat("Получение списка ожидающих коммита объектов");
            return _localStorage.GetAllAwaitingForCommit();
        }

        /// <summary>
        /// Does nothing: the wrapped storage is not disposed through this wrapper.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
