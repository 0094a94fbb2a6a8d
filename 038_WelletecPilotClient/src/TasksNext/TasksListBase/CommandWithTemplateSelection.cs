/*
 * Command that lets the user pick a task template in a dialog and then forwards the deserialized
 * template to the chain command supplied in its parameter. Nothing is forwarded when the dialog is
 * cancelled or no template is selected.
 */
using Welletec.Pilot.DataClasses;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.TasksNext.TasksListBase
{
    internal class CommandWithTemplateSelection : DelegateCommand<CommandWithTemplateSelectionParam>
    {
        public CommandWithTemplateSelection()
            : base(ExecuteMethod)
        {
        }

        public DelegateCommand<TemplateValue> Command { get; }

        public static void ExecuteMethod(CommandWithTemplateSelectionParam param)
        {
            var viewModel = new TaskTemplatesManagementViewModel(param.ViewModelContext, param.TemplateFolder);
            var result = param.ViewModelContext.DialogService.ShowDialog(viewModel);
            // A null dialog result is treated the same as a cancel.
            if (!(result ?? false))
            {
                return;
            }

            var selectedNode = viewModel.SelectedTemplate;
            if (selectedNode == null)
            {
                return;
            }

            // The template is stored as a serialized string under a fixed attribute key on the
            // selected node's storage item.
            TemplateValue templateValue = TaskTemplateSerializer.Deserialize((string)selectedNode.StorageItem.Attributes["Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054"]);

            param.ChainCommand.Execute(templateValue);
        }
    }
}
