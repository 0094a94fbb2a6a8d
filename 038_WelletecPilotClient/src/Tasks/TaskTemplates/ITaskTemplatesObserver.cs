/*
 * Lets callers start tracking task templates for a context with Load and stop with Unload.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public interface ITaskTemplatesObserver
    {
        void Load(IContextWrapper context);

        void Unload();
    }
}
