/*
 * Keeps a live map of the task templates under a root folder by reacting to the watcher's add,
 * update and remove events. Each added or updated object becomes a TaskTemplate built from its
 * name and serialized workflow attributes. Objects that fail to convert are dropped from the map.
 * The current user's id, read once, decides whether a template is personal or common.
 */
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;
using log4net;
using System;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    class TaskTemplatesObserverSession : ObjectsWatcher, ITaskTemplatesProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskTemplatesObserverSession));

        /// <summary>
        /// Keyed by object id; the concurrent dictionary lets handler writes and GetTemplates reads
        /// proceed without a lock.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, TaskTemplate> _templates = new System.Collections.Concurrent.ConcurrentDictionary<Guid, TaskTemplate>();

        private readonly int _currentUserId;

        public TaskTemplatesObserverSession(Guid rootId,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher)
            : base(rootId, new[] {"Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5"}, new[] {"Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5"}, repository, connectionListener, dispatcher)
        {
            // Read before Init, so the id is already set for any handler that Init may lead to.
            _currentUserId = repository.CurrentPerson().Id;
            Init();
        }

        public System.Collections.Generic.IEnumerable<TaskTemplate> GetTemplates()
        {
            // ConcurrentDictionary.Values returns a snapshot, so later changes do not alter a
            // sequence a caller already holds.
            return _templates.Values;
        }

        protected override void HandleUpdated(IObject obj)
        {
            var template = CreateTaskTemplate(obj);

            // A failed conversion removes any earlier version, so a template whose update cannot
            // be read disappears rather than staying stale.
            if (template != null)
                _templates[obj.Id] = template;
            else
                HandleRemoved(obj.Id);
        }

        protected override void HandleAdded(IObject obj)
        {
            HandleUpdated(obj);
        }

        protected override void HandleRemoved(Guid id)
        {
            TaskTemplate template;
            _templates.TryRemove(id, out template);
        }

        private TaskTemplate CreateTaskTemplate(IObject obj)
        {
            try
            {
                var name = (string) obj.Attributes["Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC"];
                var workflow = WorkflowSerializer.Deserialize((string) obj.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"]);
                // Templates the current user created count as Personal. Every other creator's,
                // including shared ones, count as Common.
                var kind = obj.Creator.Id == _currentUserId ? TaskTemplateKind.Personal : TaskTemplateKind.Common;
                return new TaskTemplate(obj.Id, name, workflow, kind);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing attribute, a wrong value type or unreadable
                // workflow text, is logged and yields null.
                Logger.Error(ex);
                return null;
            }
        }
    }
}
