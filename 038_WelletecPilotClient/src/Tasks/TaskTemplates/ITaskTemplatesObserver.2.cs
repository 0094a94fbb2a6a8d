/*
 * A task template provider that is loaded with a context and can later be unloaded.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public interface ITaskTemplatesObserver : ITaskTemplatesProvider
    {
        void Load(IContextWrapper context);
        void Unload();
    }
}
