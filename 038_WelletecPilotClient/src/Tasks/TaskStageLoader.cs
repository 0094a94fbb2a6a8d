/*
 * Loads the objects around a task through the repository: the workflow two levels above it, a set
 * of stages by id, and the filtered tasks of its stage. Each call builds fresh loaders from the
 * same repository, connection listener and dispatcher. LoadAllStageTasks works in two steps: it
 * loads the task's parent, then that parent's filtered children. It hands the results as tasks to
 * a stored callback on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks
{
    internal class TaskStageLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Callback of the latest LoadAllStageTasks call; StageTasksLoaded reads it when the
        /// children arrive, so a later call replaces the target of an earlier one that is still
        /// loading.
        /// </summary>
        private Action<IEnumerable<ITask>> _childrenLoadedHandler;
        private readonly TasksTypeFilter _filter;

        public TaskStageLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher)
        {
            if (repository == null) throw new ArgumentNullException("repository");
            if (connectionListener == null) throw new ArgumentNullException("connectionListener");
            if (dispatcher == null) throw new ArgumentNullException("dispatcher");

            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _filter = new TasksTypeFilter(_repository, _dispatcher);
        }

        /// <summary>
        /// Awaits two loads in turn, first the task's parent and then that parent's own parent,
        /// which is returned; yields null when the first load gives null.
        /// </summary>
        public async Task<IObject> LoadWorkflow(ITask sourcetask)
        {
            var taskParent = await new AsyncObjectLoader(_repository, _connectionListener, _dispatcher).LoadAsync(sourcetask.ParentId);
            if (taskParent == null) return null;

            return await new AsyncObjectLoader(_repository, _connectionListener, _dispatcher).LoadAsync(taskParent.Parent.Id);
        }

        /// <summary>
        /// The callers' callback form of LoadWorkflow (EditAgreementWorkflowViewModel): the loaded
        /// workflow, or null, is handed on once the loads finish.
        /// </summary>
        public async void LoadWorkflow(ITask sourcetask, Action<IObject> workflowLoaded)
        {
            workflowLoaded(await LoadWorkflow(sourcetask));
        }

        public void LoadAllStageTasks(ITask task, Action<IEnumerable<ITask>> childrenLoadedHandler)
        {
            _childrenLoadedHandler = childrenLoadedHandler;
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher);
            loader.Load(new[] { task.ParentId }, loaded => LoadStageTasks(loaded.FirstOrDefault()));
        }

        public Task<IEnumerable<IObject>> LoadStages(IEnumerable<Guid> ids)
        {
            return new AsyncObjectLoader(new SimultaneousLoader(new ObjectsLoader(_repository, _connectionListener, _dispatcher))).LoadAsync(ids);
        }

        private void LoadStageTasks(IObject stage)
        {
            if (stage == null) return;
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher);
            // The stage's children pass through the filter built in the constructor before they
            // are requested.
            loader.Load(stage.Children.Filter(_filter), StageTasksLoaded);
        }

        private void StageTasksLoaded(IEnumerable<IObject> children)
        {
            // Hands the results over on the dispatcher; the Select is lazy, so ToTask runs only
            // when the handler enumerates the sequence.
            _dispatcher.BeginInvoke(new Action(() => _childrenLoadedHandler(children.Select(c => c.ToTask()))));
        }
    }
}
