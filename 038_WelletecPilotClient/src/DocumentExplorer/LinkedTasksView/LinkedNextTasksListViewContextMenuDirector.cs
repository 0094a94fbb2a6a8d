/*
 * Builds the context menu for a list of linked tasks. The class is also a WPF value converter: a
 * binding passes the list's view model into Convert, which stores it in ViewModel and returns the
 * director itself. Construct later reads that stored view model. It adds, in order, create
 * commands, a separator, navigation, transitions, copy-link and plugin-supplied items.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.Client.DocumentExplorer.LinkedTasksView
{
    internal class LinkedNextTasksListViewContextMenuDirector : NextTasksListViewContextMenuDirectorBase, IValueConverter
    {
        public override string MenuName => "AUIDLinkedTaskListContextMenu";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If the bound value is not an INextTasksListViewModel, ViewModel becomes null and
            // Construct then adds nothing.
            ViewModel = value as INextTasksListViewModel;
            return this;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            // Only a task-viewer view model gets menu items; a null or other view model leaves the
            // menu empty.
            if (!(ViewModel is INextTaskViewerViewModel vm))
            {
                return;
            }
            NextTaskViewerContextMenuDirector.AddCreateCommands(contextMenu, vm);
            contextMenu.AddSeparator();
            AddNavigateToCommand(contextMenu, vm);
            NextTaskViewerContextMenuDirector.AddTransitions(contextMenu, vm);
            NextTaskViewerContextMenuDirector.AddCopyLink(contextMenu, vm);
            AddExtensionsCommands(contextMenu, vm);
        }

        private void AddNavigateToCommand(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            // Navigation reuses the double-click command, so the menu item and a double-click do
            // the same thing.
            contextMenu.AddItem("miNavigateToTask").WithCommand(vm.OnTaskDoubleClickCommand);
        }
        
        private static void AddExtensionsCommands(IContextMenuBuilder contextMenu, INextTasksListViewModel vm)
        {
            foreach (var standardCommand in vm.ExtensionsService.GetService<IMenu<LinkedTasksContext2>>().ToList())
            {
                // The data objects are rebuilt from the current selection for each plugin menu;
                // with no selection the list is empty and the flag is false.
                var dataObjects = vm.SelectedTasks.Select(x => DataObjects.Create(x.StorageItem)).ToList();
                var context = new LinkedTasksContext2(dataObjects, dataObjects.Any());
                // The using block disposes each plugin's builder before the next plugin menu is
                // built.
                using (var builder = new PluginMenuBuilder<LinkedTasksContext2>(contextMenu, standardCommand, context))
                {
                    standardCommand.Build(builder, context);
                }
            }
        }
    }
}
