using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    /// <summary>
    /// Template provider that must be loaded with a context before use and unloaded after.
    /// </summary>
    public interface ITaskTemplatesObserver : ITaskTemplatesProvider
    {
        void Load(IContextWrapper context);
        void Unload();
    }
}
