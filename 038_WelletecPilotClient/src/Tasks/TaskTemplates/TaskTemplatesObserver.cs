/*
 * Owns the current template-watching session and hands out its templates. Load replaces any
 * existing session with a new one over the template root, and GetTemplates reads from that
 * session.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public class TaskTemplatesObserver : ITaskTemplatesObserver, ITaskTemplatesProvider
    {
        private readonly IContextThreadDispatcher _dispatcher;

        private TaskTemplatesObserverSession _session;

        public TaskTemplatesObserver(IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public System.Collections.Generic.IEnumerable<TaskTemplate> GetTemplates()
        {
            // Before the first Load there is no session, so an empty sequence is returned.
            if (_session == null)
                return System.Linq.Enumerable.Empty<TaskTemplate>();

            return _session.GetTemplates();
        }

        public void Load(IContextWrapper context)
        {
            // Disposes the previous session first, so a repeated Load does not leave the old
            // session running.
            Unload();

            var repository = context.GetRepository();
            var connectionListener = context.GetConnectionListener(_dispatcher);
            _session = new TaskTemplatesObserverSession(DObject.TaskTemplateRootId, repository, connectionListener, _dispatcher);
        }

        public void Unload()
        {
            if (_session != null)
                _session.Dispose();
        }
    }
}
