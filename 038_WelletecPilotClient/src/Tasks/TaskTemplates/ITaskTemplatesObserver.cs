using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public interface ITaskTemplatesObserver
    {
        void Load(IContextWrapper context);

        void Unload();
    }
}
