using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Welletec.Pilot.Client.Common.ObjectsWatcher;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// The task templates the programs register as ITaskTemplatesObserver and ITaskTemplatesProvider.
    /// Each Load watches the templates root afresh; before the first Load there are none.
    /// </summary>
    public class TaskTemplatesObserver : ITaskTemplatesObserver
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private TaskTemplatesObserverSession _session;

        public TaskTemplatesObserver(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IEnumerable<Template> GetTemplates()
        {
            var session = _session;
            return session == null ? Enumerable.Empty<Template>() : session.GetTemplates();
        }

        public void Load(IContextWrapper context)
        {
            Unload();
            _session = new TaskTemplatesObserverSession(DObject.TaskTemplateRootId, context.GetRepository(),
                context.GetConnectionListener(_dispatcher), _dispatcher);
        }

        public void Unload()
        {
            _session?.Dispose();
            _session = null;
        }
    }

    /// <summary>
    /// Watches the templates root for templates, walking into template folders: each template as
    /// the saved task or workflow (its value attribute), with the names of the folders above it.
    /// </summary>
    class TaskTemplatesObserverSession : ObjectsWatcher
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TaskTemplatesObserverSession));

        private const string TemplateTypeName = "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5";
        private const string TemplateFolderTypeName = "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5";
        private const string TemplateNameAttribute = "Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC";
        private const string TemplateValueAttribute = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054";

        private readonly Guid _rootId;
        private readonly ConcurrentDictionary<Guid, Template> _templates = new ConcurrentDictionary<Guid, Template>();

        public TaskTemplatesObserverSession(Guid rootId, IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher)
            : base(rootId, new[] { TemplateTypeName }, new[] { TemplateFolderTypeName }, repository, connectionListener, dispatcher)
        {
            _rootId = rootId;
            // Init runs last: the handlers it may trigger fill _templates.
            Init();
        }

        public IEnumerable<Template> GetTemplates()
        {
            return _templates.Values;
        }

        protected override void HandleAdded(IObject obj)
        {
            HandleUpdated(obj);
        }

        protected override void HandleUpdated(IObject obj)
        {
            // A template that does not parse is dropped, so a broken update hides it.
            var template = CreateTemplate(obj);
            if (template != null)
                _templates[obj.Id] = template;
            else
                HandleRemoved(obj.Id);
        }

        protected override void HandleRemoved(Guid id)
        {
            _templates.TryRemove(id, out _);
        }

        private Template CreateTemplate(IObject obj)
        {
            try
            {
                var name = (string)obj.Attributes[TemplateNameAttribute];
                var value = TaskTemplateSerializer.Deserialize((string)obj.Attributes[TemplateValueAttribute]);
                var path = new List<string>();
                for (var folder = obj.Parent; folder != null && folder.Id != _rootId; folder = folder.Parent)
                    path.Insert(0, folder.Title);
                return new Template(obj.Id, name, value, path, obj.Parent?.Id ?? _rootId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
