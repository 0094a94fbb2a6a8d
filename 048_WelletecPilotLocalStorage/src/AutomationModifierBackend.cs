/*
 * Exposes an existing ModifierBackend through the IChangesProvidingBackend interface, passing
 * every call straight to the wrapped instance. GetObject is the one call that changes behaviour:
 * it turns some lookup failures into AutomationException. The async members do no asynchronous
 * work; they run the synchronous call on the caller's thread and wrap its result in a completed
 * task. The wrapper holds no state of its own beyond the backend reference, so changes, caches and
 * registrations all live in the wrapped backend.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.AutomationScripts;

namespace Welletec.Pilot.LocalStorage
{
    public class AutomationModifierBackend : IChangesProvidingBackend
    {
        private readonly ModifierBackend _backend;

        public AutomationModifierBackend(ModifierBackend backend)
        {
            _backend = backend;
        }

        public Guid GetDatabaseId()
        {
            return _backend.GetDatabaseId();
        }

        public IReadOnlyDictionary<int, INType> GetTypes()
        {
            return _backend.GetTypes();
        }

        public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
        {
            return _backend.GetUserStates();
        }

        /// <summary>
        /// Runs GetSubscribers synchronously and returns an already completed task, so any
        /// exception is thrown before a task exists rather than stored in the task.
        /// </summary>
        public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
        {
            return Task.FromResult(GetSubscribers(obj));
        }

        public INPerson CurrentPerson()
        {
            return _backend.CurrentPerson();
        }

        public IReadOnlyDictionary<int, INPerson> GetPeople()
        {
            return _backend.GetPeople();
        }

        public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
        {
            return _backend.GetOrganisationUnits();
        }

        public INMetadata GetMetadata()
        {
            return _backend.GetMetadata();
        }

        /// <summary>
        /// Errors for which ReconnectCouldHelp returns true are rethrown as AutomationException
        /// carrying the requested id, with the original error as the inner exception. All other
        /// errors propagate unchanged, and the bare throw keeps their stack trace.
        /// </summary>
        public INObject GetObject(Guid id)
        {
            try
            {
                return _backend.GetObject(id);
            }
            catch (Exception ex)
            {
                if (ex.ReconnectCouldHelp())
                {
                    throw new AutomationException("Object not found -" + id, ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Goes through GetObject, so the same exception translation applies, and it is thrown
        /// synchronously to the caller.
        /// </summary>
        public Task<INObject> GetObjectAsync(Guid id)
        {
            return Task.FromResult(GetObject(id));
        }

        public IObjectSecurity GetObjectSecurity()
        {
            return _backend.GetObjectSecurity();
        }

        public IReadOnlyDictionary<Guid, INChange> Changes => _backend.Changes;

        public void Register(IProvideChanges provideChanges)
        {
            _backend.Register(provideChanges);
        }

        public INChange GetChange(Guid id)
        {
            return _backend.GetChange(id);
        }

        public IFileStorageHandler GetFileStorageHandler()
        {
            return _backend.GetFileStorageHandler();
        }

        public IReadOnlyCollection<int> GetSubscribers(INObject obj)
        {
            return _backend.GetSubscribers(obj);
        }

        public IEnumerable<INObject> GetObjects(Guid[] ids)
        {
            return _backend.GetObjects(ids);
        }
    }
}
