/*
 * Answers task and workflow type queries from a TaskTypesService built out of the repository's
 * type metadata. It rebuilds that service when the repository raises Initialized, when it sends a
 * metadata notification, and once at construction if the repository is already initialized. Until
 * the first load, single-type queries return null and list queries return new empty lists.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class RepositoryTaskTypesService : ITaskTypesService, IListener<INMetadata>, IDispatchingListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private ITaskTypesService _instance;

        public RepositoryTaskTypesService(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;

            // The handlers are attached before IsInitialized is checked, so an initialization
            // occurring after the check still reaches RepositoryOnInitialized.
            _repository.Initialized += RepositoryOnInitialized;
            _repository.Subscribe(this);
            if (_repository.IsInitialized)
            {
                LoadTypes();
            }
        }

        #region ITaskTypesService

        public INType RootType => _instance?.RootType;
        /// <summary>
        /// Each fallback allocates a new list, so a caller modifying it does not affect later
        /// results.
        /// </summary>
        public List<INType> RootTaskTypes => _instance?.RootTaskTypes ?? new List<INType>();
        public List<INType> RootWorkflowTypes => _instance?.RootWorkflowTypes ?? new List<INType>();
        public List<INType> AllTaskTypes => _instance?.AllTaskTypes ?? new List<INType>();
        public List<INType> TaskRootChildTypes => _instance?.TaskRootChildTypes ?? new List<INType>();
        public List<INType> AllWorkflowTypes => _instance?.AllWorkflowTypes ?? new List<INType>();
        public IContextThreadDispatcher Dispatcher => _dispatcher;
        public INType GetStageType(INType workflowType) => _instance?.GetStageType(workflowType);
        public IEnumerable<INType> GetStageTaskTypes(INType stageType) => _instance?.GetStageTaskTypes(stageType) ?? new List<INType>();
        public IEnumerable<INType> GetSubTaskTypes(INType type) => _instance?.GetSubTaskTypes(type) ?? new List<INType>();
        public IEnumerable<INType> GetSubWorkflowTypes(INType type) => _instance?.GetSubWorkflowTypes(type) ?? new List<INType>();

        #endregion

        #region IListener<INMetadata>

        /// <summary>
        /// Any metadata notification rebuilds everything; the notified items themselves are not
        /// inspected.
        /// </summary>
        void IListener<INMetadata>.Notify(IEnumerable<INMetadata> e)
        {
            LoadTypes();
        }

        #endregion

        private void RepositoryOnInitialized(object sender, EventArgs e)
        {
            LoadTypes();
        }

        private void LoadTypes()
        {
            var metadata = _repository.GetTypes();
            // The new service is fully built before the field is assigned, so readers see either
            // the old instance or the new one.
            _instance = new TaskTypesService(metadata);
        }
    }
}
