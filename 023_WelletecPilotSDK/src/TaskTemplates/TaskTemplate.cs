using System;

namespace Welletec.Pilot.SDK.TaskTemplates
{
    /// <summary>
    /// A task template handed to the new-tasks dialog; the host reads nothing from it itself.
    /// </summary>
    [Serializable]
    public class TaskTemplate
    {
    }
}
