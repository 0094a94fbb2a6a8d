using System.Collections.Generic;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface ITaskTemplatesProvider
    {
        /// <summary>
        /// Lists the templates available for creating tasks.
        /// </summary>
        IEnumerable<Template> GetTemplates();
    }
}
