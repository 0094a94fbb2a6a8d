/*
 * Adds a Load taking a context wrapper, and an Unload, to ITaskTemplatesProvider.
 */
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface ITaskTemplatesObserver : ITaskTemplatesProvider
    {
        void Load(IContextWrapper context);
        void Unload();
    }
}
