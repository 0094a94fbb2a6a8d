/*
 * Builds the context menu of a linked tasks list. As a value converter, it receives the list's
 * view model through a binding, stores it in ViewModel and returns itself, so the binding yields a
 * director tied to that view model. Construct then chooses items from the selection and the
 * creation rights, adds state transitions for the selection, and lets each plugin menu for
 * LinkedTasksContext2 add its own items.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Client.Controls.ObjContextMenu;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Client.Tasks.TaskTemplates;
using Welletec.Pilot.Client.Tasks.TasksListBase;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    class LinkedTasksListViewContextMenuDirector : TasksListViewContextMenuDirectorBase, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an ITasksListViewModel leaves ViewModel null.
            ViewModel = value as ITasksListViewModel;
            return this;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // With nothing selected and creation allowed, the menu offers only the creation items
            // and the template submenu, and the early return skips transitions and plugin items.
            // With nothing selected and creation not allowed, the method continues with an empty
            // selection.
            if (ViewModel.SelectedNodes.Count == 0 && ViewModel.CanCreateNewTask)
            {
                contextMenu.AddItem("miCreateNewTask").WithCommand(ViewModel.CreateNewTaskCommand);
                contextMenu.AddItem("miCreateNewAgreementTask").WithCommand(ViewModel.CreateNewAgreementTaskCommand);
                contextMenu.AddItem("miCreateNewReviewTask").WithCommand(ViewModel.CreateNewReviewTaskCommand);
                contextMenu.AddSeparator();
                TaskTemplateContextMenu.WithCreateFromTemplateItem(contextMenu, ViewModel, LocalizationResources.CreateFromTemplateMenuHeader, ViewModel.SelectedNodes.Select(i => i.StorageItem));
                return;
            }
            if (ViewModel.SelectedNodes.Count == 1)
            {
                if (ViewModel.CanCreateNewTask)
                {
                    contextMenu.AddItem("miCreateCopyTask").WithCommand(ViewModel.CreateCopyTaskCommand);
                    contextMenu.AddSeparator();
                }

                contextMenu.AddItem("miEditWorkflow").WithCommand(ViewModel.EditWorkflowCommand);
                // The selected node is passed as the parameter of the double-click command, so
                // navigating behaves like double-clicking that node.
                contextMenu.AddItem("miNavigateToTask").WithCommand(ViewModel.OnDoubleClickCommand).WithCommandParameter(ViewModel.SelectedNodes[0]);
            }

            BuildStateTransitionsMenu(contextMenu, ViewModel.SelectedNodes);

            var extensionsContext = ((IExtensionsService)ViewModel.ExtensionsObserver);
            var extensions = extensionsContext.GetService<Welletec.Pilot.SDK.Menu.IMenu<LinkedTasksContext2>>().ToList();
            foreach (var ext in extensions)
            {
                // Each plugin gets its own context, built from the selected storage items and a
                // flag telling whether any are selected.
                var objects = ViewModel.SelectedNodes.Select(x => DataObjects.Create(x.StorageItem)).ToList();
                var pcontext = new LinkedTasksContext2(objects, objects.Any());

                using (var b = new PluginMenuBuilder<LinkedTasksContext2>(contextMenu, ext, pcontext))
                    ext.Build(b, pcontext);
            }
        }
    }
}
