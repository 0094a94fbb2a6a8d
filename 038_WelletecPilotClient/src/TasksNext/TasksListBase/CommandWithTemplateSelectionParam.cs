/*
 * Read-only bundle passed as the template-selection command's parameter: the folder whose
 * templates are offered, the context that supplies the dialog service, and the command that
 * receives the chosen template.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.ProjectionsRepository;
using System.Windows.Input;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    internal class CommandWithTemplateSelectionParam
    {
        public CommandWithTemplateSelectionParam(TemplateFolder folder, IViewModelContext viewModelContext, ICommand chainCommand)
        {
            TemplateFolder = folder;
            ViewModelContext = viewModelContext;
            ChainCommand = chainCommand;
        }

        public IViewModelContext ViewModelContext { get; }

        public ICommand ChainCommand { get; }

        public TemplateFolder TemplateFolder { get; }
    }
}
