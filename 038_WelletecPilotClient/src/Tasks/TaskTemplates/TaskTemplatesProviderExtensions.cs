/*
 * Filters a provider's templates with a TaskTemplateFilter; Where is lazy, so matching happens
 * only when the result is enumerated.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public static class TaskTemplatesProviderExtensions
    {
        public static System.Collections.Generic.IEnumerable<TaskTemplate> GetTemplates(this ITaskTemplatesProvider provider, TaskTemplateFilter filter)
        {
            return System.Linq.Enumerable.Where(provider.GetTemplates(), x => filter.Matches(x));
        }
    }
}
