/*
 * Gives task-template views one place to get the template provider, the projections repository and
 * the view-model context they work with.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public interface ITaskTemplateViewModel
    {
        ProjectionsRepository.ITaskTemplatesProvider TaskTemplatesProvider { get; }
        IProjectionsRepository Repository { get; }
        IViewModelContext ViewModelContext { get; }
    }
}
