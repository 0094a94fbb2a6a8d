/*
 * Presents an IProjectionsRepository through the IBackend interface by forwarding every call to
 * the repository passed at construction. Object and settings reads unwrap the repository's result
 * through its Source property, so callers get the plain INObject or INSettings. Bulk object reads
 * are requested at low operation priority. Writes, messaging and chat calls pass their arguments
 * through unchanged, and the repository reference is the only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class ProjectionsRepositoryBackendAdapter : IBackend
    {
        /// <summary>
        /// Set once in the constructor; every member below delegates to it.
        /// </summary>
        private readonly IProjectionsRepository _repository;

        public ProjectionsRepositoryBackendAdapter(IProjectionsRepository repository)
        {
            _repository = repository;
        }

        public IDictionary<int, INType> GetTypes()
        {
            return _repository.GetTypes();
        }

        public INPerson CurrentPerson()
        {
            return _repository.CurrentPerson();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _repository.GetPeople();
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _repository.GetOrganisationUnits();
        }
        
        public INObject GetObject(Guid id)
        {
            // Returns the Source of the repository's result rather than the result itself, so
            // callers see only the underlying object.
            return _repository.GetObject(id).Source;
        }

        public IEnumerable<INObject> GetObjects(IEnumerable<Guid> ids)
        {
            // Select is lazy, so each result is mapped to its Source only as the caller enumerates
            // the sequence.
            return _repository.GetObjects(ids, OperationPriority.Low).Select(x => x.Source);
        }

        public void Apply(Guid id, IEnumerable<INChange> change, IEnumerable<Guid> newFileBodies)
        {
            _repository.Apply(id, change, newFileBodies);
        }

        public void Apply(DPersonUpdateInfo updateInfo)
        {
            _repository.Apply(updateInfo);
        }

        public void Apply(DOrganisationUnitUpdateInfo updateInfo)
        {
            _repository.Apply(updateInfo);
        }

        public INSettings GetSettings(bool loadAll)
        {
            // loadAll is passed on as given, and the result is unwrapped to its Source as in
            // GetObject.
            return _repository.GetSettings(loadAll).Source;
        }

        public void ChangeSettings(INSettingsChange change)
        {
            _repository.ChangeSettings(change);
        }

        public void SendMessage(INMessage message)
        {
            _repository.SendMessage(message);
        }

        public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> chatMembersListener)
        {
            // Chat members arrive through the listener rather than as a return value.
            _repository.LoadChatMembers(chatId, chatMembersListener);
        }

        public void TypingMessage(Guid chatId)
        {
            _repository.TypingMessage(chatId);
        }
    }
}
