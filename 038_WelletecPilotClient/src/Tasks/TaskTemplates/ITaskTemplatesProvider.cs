/*
 * Supplies the available task templates as a sequence.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public interface ITaskTemplatesProvider
    {
        IEnumerable<TaskTemplate> GetTemplates();
    }
}
