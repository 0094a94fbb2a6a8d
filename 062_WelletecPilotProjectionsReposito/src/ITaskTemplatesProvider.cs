/*
 * Returns the available task templates as a sequence.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ITaskTemplatesProvider
    {
        IEnumerable<Template> GetTemplates();
    }
}
