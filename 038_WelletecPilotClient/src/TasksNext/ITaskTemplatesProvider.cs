/*
 * Contract that supplies a sequence of Template objects, with no arguments or filtering.
 */
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.TasksNext
{
    public interface ITaskTemplatesProvider
    {
        IEnumerable<Template> GetTemplates();
    }
}
