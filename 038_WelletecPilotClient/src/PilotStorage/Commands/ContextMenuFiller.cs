/*
 * Fills the context menu for a selection of storage paths. Nothing is added for an empty selection
 * or for one containing a Workfolder or AvailableForMeFolder item. Otherwise one of three command
 * sets is chosen: all directories, all files, or mixed. A common tail follows, then menu items
 * from plugin extensions. Every command goes through AddItem or AddSubmenuItem, which skip hidden
 * commands and record each command's enabled state. The attach-to submenus hold fixed task
 * commands and a tree of task templates, capped at MAX_COMMANDS_COUNT entries per level.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Client.PilotStorage.Commands.Commands;
using Welletec.Pilot.Client.PilotStorage.Tools;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.PluginLoader.ClientHost.Menu;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;

namespace Welletec.Pilot.Client.PilotStorage.Commands
{
    internal class ContextMenuFiller
    {
        private readonly ICommandsController _controller;
        private readonly IExtensionsObserver _extensionsObserver;
        private readonly IPilotStorage _storage;
        private readonly ITaskTemplatesProvider _taskTemplatesProvider;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IContextWrapper _context;
        /// <summary>
        /// Per-level cap on template subfolders and templates counted together. Example: a folder
        /// with 5 subfolders and 4 templates shows 5 subfolders and 2 templates (count reaches 7),
        /// then a separator and one selection command in place of the last 2 templates.
        /// </summary>
        private const int MAX_COMMANDS_COUNT = 7;

        public ContextMenuFiller(ICommandsController controller,
            IExtensionsObserver extensionsObserver,
            IPilotStorage storage,
            ITaskTemplatesProvider taskTemplatesProvider,
            IContextThreadDispatcher dispatcher,
            IContextWrapper context)
        {
            _controller = controller;
            _extensionsObserver = extensionsObserver;
            _storage = storage;
            _taskTemplatesProvider = taskTemplatesProvider;
            _dispatcher = dispatcher;
            _context = context;
        }

        /// <summary>
        /// Menu order follows the order of these calls, because the builder appends each item.
        /// </summary>
        public void Fill(List<PathInfo> paths, IPilotStorageMenuBuilder builder)
        {
            // This early return also matters because All on an empty list is true, which would
            // otherwise pick the directory branch.
            if (paths.Count == 0)
            {
                return;
            }

            // A single matching path suppresses the entire menu, including the shared tail and the
            // extension items.
            if (paths.Any(
                    p =>
                    {
                        var projectItem = _storage.GetProjectItem(p.Path);
                        return projectItem is Workfolder || projectItem is AvailableForMeFolder;
                    }))
            {
                return;
            }

            if (paths.All(p => p.IsDirectory))
            {
                AddItem(builder, _controller.DescriptionCommand, paths);
                AddItem(builder, _controller.CommitCommand, paths);
                AddItem(builder, _controller.GetLatestVersionCommand, paths);
                AddItem(builder, _controller.DiscardCommand, paths);
                AddItem(builder, _controller.RevertCommand, paths);
                AddItem(builder, _controller.DownloadCommand, paths);
                AddItem(builder, _controller.SharingSettingsCommand, paths);
                AddItem(builder, _controller.ShowChatCommand, paths);
                AddItem(builder, _controller.SubscribeCommand, paths);
                AddItem(builder, _controller.UnsubscribeCommand, paths);
                AddAttachToCommands(builder, paths);
                AddItem(builder, _controller.UnmountCommand, paths);
                AddItem(builder, _controller.ShowProjectsExplorerCommand, paths);
                AddItem(builder, _controller.ShowPropertiesCommand, paths);
            }
            else if (paths.All(p => !p.IsDirectory))
            {
                AddItem(builder, _controller.DescriptionCommand, paths);
                AddItem(builder, _controller.UnlockCommand, paths);
                AddItem(builder, _controller.DiscardCommand, paths);
                AddItem(builder, _controller.GetLatestVersionCommand, paths);
                AddItem(builder, _controller.CommitCommand, paths);
                AddItem(builder, _controller.PublishAndCommitCommand, paths);
                AddItem(builder, _controller.AppendPublishAndCommitCommand, paths);
                AddItem(builder, _controller.RevertCommand, paths);
                AddItem(builder, _controller.DownloadCommand, paths);
                AddItem(builder, _controller.SharingSettingsCommand, paths);
                AddItem(builder, _controller.ShowChatCommand, paths);
                AddItem(builder, _controller.ShowHistoryCommand, paths);
                AddItem(builder, _controller.SubscribeCommand, paths);
                AddItem(builder, _controller.UnsubscribeCommand, paths);
                AddAttachToCommands(builder, paths);
                AddItem(builder, _controller.LockCommand, paths);
                AddItem(builder, _controller.ShowPropertiesCommand, paths);
            }
            else
            {
                AddItem(builder, _controller.CommitCommand, paths);
                AddItem(builder, _controller.GetLatestVersionCommand, paths);
                AddItem(builder, _controller.SharingSettingsCommand, paths);
                AddItem(builder, _controller.ShowChatCommand, paths);
                AddItem(builder, _controller.SubscribeCommand, paths);
                AddItem(builder, _controller.UnsubscribeCommand, paths);
                AddAttachToCommands(builder, paths);

                AddItem(builder, _controller.ShowProjectsExplorerCommand, paths);
                AddItem(builder, _controller.ShowPropertiesCommand, paths);
            }

            // These three are appended to every menu that passes the checks above, after the
            // branch-specific items.
            AddItem(builder, _controller.CopyLinkCommand, paths);
            AddItem(builder, _controller.FreezeCommand, paths);
            AddItem(builder, _controller.UnfreezeCommand, paths);
            // New-style extension menus are built before old-style ones, so their items come first
            // unless a plugin inserts by index.
            AddExtensionItems(paths, builder);
            AddExtensionItemsOld(paths, builder);
        }

        /// <summary>
        /// Each submenu is filled only when its submenu command is visible, because AddSubmenuItem
        /// returns null otherwise. Task and workflow commands are still fetched when their submenu
        /// is hidden.
        /// </summary>
        private void AddAttachToCommands(IPilotStorageMenuBuilder builder, List<PathInfo> paths)
        {
            var taskCommands = _controller.GetTaskCommands().ToList();
            var tasksSubmenuBuilder = AddSubmenuItem(builder, _controller.AttachToSimpleTaskSubMenuCommand, paths);
            if (tasksSubmenuBuilder != null)
            {
                if (taskCommands.Any())
                {
                    foreach (var command in taskCommands)
                    {
                        AddItem(tasksSubmenuBuilder, command, paths);
                    }
                }

                AddTaskTemplatesTree(false, tasksSubmenuBuilder, paths);
            }

            var workflowsSubmenuBuilder = AddSubmenuItem(builder, _controller.AttachToWorkflowSubMenuCommand, paths);
            var workflowCommands = _controller.GetWorkflowCommands().ToList();
            if (workflowsSubmenuBuilder != null)
            {
                foreach (var command in workflowCommands)
                {
                    AddItem(workflowsSubmenuBuilder, command, paths);
                }

                AddTaskTemplatesTree(true, workflowsSubmenuBuilder, paths);
            }
        }

        /// <summary>
        /// Keeps only templates whose TypeId is among the root workflow or root task type ids; the
        /// HashSet gives constant-time lookups. When the resulting tree is not empty, a folder
        /// command is placed ahead of the tree entries.
        /// </summary>
        private void AddTaskTemplatesTree(bool isForWorflows,
            IPilotStorageMenuBuilder tasksSubmenuBuilder,
            List<PathInfo> paths)
        {
            var taskTypes = new HashSet<int>(
                isForWorflows
                    ? _context.TaskTypesService.RootWorkflowTypes.Select(x => x.Id)
                    : _context.TaskTypesService.RootTaskTypes.Select(x => x.Id)
            );

            var tree = TemplateFiller.BuildTree(_taskTemplatesProvider
                .GetTemplates()
                .Where(x => taskTypes.Contains(x.Value.TypeId))
            );

            if (!tree.IsEmpty())
            {
                if (isForWorflows)
                {
                    AddItem(tasksSubmenuBuilder, new WorkflowTemplateFolderCommand(), paths);
                }
                else
                {
                    AddItem(tasksSubmenuBuilder, new TaskTemplateFolderCommand(null), paths);
                }
            }

            PopulateTemplatesCore(tree, tasksSubmenuBuilder, paths);
        }

        /// <summary>
        /// Recursive, with subfolders first and then templates. The counter is shared by both loops
        /// but is local to each call, so every nesting level gets its own limit.
        /// </summary>
        private void PopulateTemplatesCore(TemplateFolder folder,
            IPilotStorageMenuBuilder tasksSubmenuBuilder,
            List<PathInfo> paths)
        {
            var commandsCount = 0;
            foreach (var subfolder in folder.Subfolders)
            {
                var command = new TaskTemplateFolderCommand(subfolder.Key);
                // The limit is checked before adding, so the overflow command takes the place of
                // the eighth and later entries. Returning here also skips all of this level's
                // templates.
                if (AddMoreCommand(folder, tasksSubmenuBuilder, paths, commandsCount))
                {
                    return;
                }

                var subfolderBuilder = AddSubmenuItem(tasksSubmenuBuilder, command, paths);
                // The counter increases even when the subfolder submenu is hidden and
                // AddSubmenuItem returned null.
                commandsCount++;
                if (subfolderBuilder != null)
                {
                    PopulateTemplatesCore(subfolder.Value, subfolderBuilder, paths);
                }
            }
            foreach (var template in folder.Templates)
            {
                if (AddMoreCommand(folder, tasksSubmenuBuilder, paths, commandsCount))
                {
                    return;
                }

                // A new command object is created and registered with the controller for every
                // template shown, each time the menu is filled.
                var attachToTemplateCommand = new NewTaskFromTemplateCommand(template, _storage, _context);
                _controller.RegisterCommand(attachToTemplateCommand);

                AddItem(tasksSubmenuBuilder, attachToTemplateCommand, paths);
                commandsCount++;
            }
        }

        /// <summary>
        /// Returns true once the limit is reached, after adding a separator and a registered
        /// selection command bound to the current folder; callers stop filling this level on true.
        /// </summary>
        private bool AddMoreCommand(TemplateFolder folder,
            IPilotStorageMenuBuilder tasksSubmenuBuilder,
            List<PathInfo> paths,
            int commandsCount)
        {
            if (commandsCount >= MAX_COMMANDS_COUNT)
            {
                // The index equals the current item count, so the separator goes at the end.
                tasksSubmenuBuilder.AddSeparator(tasksSubmenuBuilder.Items.Count());

                var selectCommand = new AttachToSelectedTemplateCommand(folder, _storage, _context);
                _controller.RegisterCommand(selectCommand);

                AddItem(tasksSubmenuBuilder, selectCommand, paths);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hidden commands are skipped entirely. Visible ones appear even when IsEnabled is false,
        /// with that state recorded on the item.
        /// </summary>
        private void AddItem(IPilotStorageMenuBuilder builder, IPilotStorageCommand command, List<PathInfo> paths)
        {
            if (!command.IsVisible(paths))
            {
                return;
            }

            builder.AddItem(command.CommandName)
                   .WithCommand(command.CommandId)
                   .WithHeader(command.GetCaption(paths))
                   .WithIcon16X16(command.GetIcon16X16(paths))
                   .WithIsEnabled(command.IsEnabled(paths));
        }

        /// <summary>
        /// Same as AddItem, but returns the new item's submenu builder, or null when the command is
        /// hidden; callers use null to skip filling it.
        /// </summary>
        private IPilotStorageMenuBuilder AddSubmenuItem(IPilotStorageMenuBuilder builder, IPilotStorageCommand command, List<PathInfo> paths)
        {
            if (!command.IsVisible(paths))
            {
                return null;
            }

            return builder.AddItem(command.CommandName)
                   .WithCommand(command.CommandId)
                   .WithHeader(command.GetCaption(paths))
                   .WithIcon16X16(command.GetIcon16X16(paths))
                   .WithIsEnabled(command.IsEnabled(paths))
                   .CreateSubmenu();
        }

        /// <summary>
        /// Storage objects are resolved again for each IStorageContextMenu extension. Each
        /// extension builds through its own StorageMenuHost, which is disposed right after
        /// BuildContextMenu.
        /// </summary>
        private void AddExtensionItemsOld(List<PathInfo> paths, IPilotStorageMenuBuilder builder)
        {
            var items = _extensionsObserver.GetService<IStorageContextMenu>();
            foreach (var extension in items)
            {
                var objs = new List<IStorageDataObject>();
                foreach (var pathInfo in paths)
                {
                    // Получаем объекты хранилища для ассоциированного пути
                    var path = PathConverter.GetAbsolutePath(pathInfo.Path, _storage);
                    var obj = _storage.GetStorageItem(path);
                    objs.Add(obj);
                }

                using (var host = new StorageMenuHost(builder, _controller, extension, _dispatcher))
                {
                    extension.BuildContextMenu(host, objs);
                }
            }
        }

        private void AddExtensionItems(List<PathInfo> paths, IPilotStorageMenuBuilder builder)
        {
            // Materialized with ToList before the loop. Each service gets its own objects list,
            // StorageContext and host, and the host is disposed after Build returns.
            var services = _extensionsObserver.GetService<IMenu<StorageContext>>().ToList();
            foreach (var service in services)
            {
                var objs = new List<IStorageDataObject>();
                foreach (var pathInfo in paths)
                {
                    string path = PathConverter.GetAbsolutePath(pathInfo.Path, _storage);
                    var obj = _storage.GetStorageItem(path);
                    objs.Add(obj);
                }

                var context = new StorageContext(objs);

                using (var host = new PluginStorageMenuBuilder(builder, _controller, service, context, _dispatcher))
                {
                    service.Build(host, context);
                }
            }
        }
    }
}
