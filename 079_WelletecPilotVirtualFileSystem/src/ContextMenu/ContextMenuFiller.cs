/*
 * Builds the context menu for a selection of virtual file system paths from a fixed list of
 * controller commands. The list depends on the platform and on whether the selection holds only
 * directories, only files, or both. Every candidate passes through AddItem or AddSubmenuItem,
 * which drop commands that report themselves invisible for the selection, so each command decides
 * whether it appears and whether it is enabled. Outside Unix, attach-to-task and
 * attach-to-workflow submenus are added and filled with predefined commands and a tree of task
 * templates. That tree is capped at seven entries per level and fifty in total, with an overflow
 * entry that works on a whole folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VirtualFileSystem.Commands;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
{
    class ContextMenuFiller
    {
        /// <summary>
        /// Made once per filler instance and given to the folder command placed at the top of the
        /// task template submenu; the workflow id below does the same for the workflow submenu.
        /// </summary>
        public Guid TaskTemplateFolderRootId = Guid.NewGuid();
        public Guid WorkflowTemplateFolderRootId = Guid.NewGuid();

        private readonly ICommandsController _controller;
        private readonly IExtensionContextMenuFiller _extensionContextMenuFiller;
        private readonly IPilotStorage _storage;
        private readonly ITaskTemplatesProvider _taskTemplatesProvider;
        private readonly IContextWrapper _context;

        /// <summary>
        /// Per-level cap: once seven subfolders or templates sit in one submenu, the next one is
        /// replaced by a separator and an AttachToSelectedTemplateCommand for that folder.
        /// </summary>
        const int MAX_COMMANDS_COUNT = 7;

        public ContextMenuFiller(ICommandsController controller, IExtensionContextMenuFiller extensionContextMenuFiller, IPilotStorage storage,
          ITaskTemplatesProvider taskTemplatesProvider, IContextWrapper context)
        {
            _controller = controller;
            _extensionContextMenuFiller = extensionContextMenuFiller;
            _storage = storage;
            _taskTemplatesProvider = taskTemplatesProvider;
            _context = context;
        }

        /// <summary>
        /// Cap on entries added across the whole template tree of one submenu; each separator with
        /// its overflow entry counts as two.
        /// </summary>
        const int TOTAL_MAX_COMMANDS_COUNT = 50;


        /// <summary>
        /// Item order within each branch below is the order in which the menu shows them.
        /// </summary>
        public void Fill(List<PathInfo> paths, IPilotStorageMenuBuilder builder)
        {
            if (paths.Count == 0)
            {
                return;
            }

            // A single Workfolder or AvailableForMeFolder anywhere in the selection suppresses the
            // whole menu.
            if (paths.Any(p => _storage.GetProjectItem(p.Path) is Workfolder || _storage.GetProjectItem(p.Path) is AvailableForMeFolder))
            {
                return;
            }

            // The Unix menu leaves out sharing, chat, history, the attach submenus, explorer and
            // properties, and this branch returns before the extension filler is called.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if (paths.All(p => p.IsDirectory))
                {
                    // A single directory with an empty path gets only connection settings and
                    // quit, and not the common commands further down.
                    if (paths.Count == 1 && paths.First().Path == "")
                    {
                        AddItem(builder, _controller.ShowConnectionSettigsCommand, paths);
                        AddItem(builder, _controller.QuitCommand, paths);
                        return;
                    }
                    else
                    {
                        AddItem(builder, _controller.DescriptionCommand, paths);
                        AddItem(builder, _controller.CommitCommand, paths);
                        AddItem(builder, _controller.GetLatestVersionCommand, paths);
                        AddItem(builder, _controller.DiscardCommand, paths);
                        AddItem(builder, _controller.RevertCommand, paths);
                        AddItem(builder, _controller.DownloadCommand, paths);
                        AddItem(builder, _controller.SubscribeCommand, paths);
                        AddItem(builder, _controller.UnsubscribeCommand, paths);
                        AddItem(builder, _controller.UnmountCommand, paths);
                    }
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
                    AddItem(builder, _controller.SubscribeCommand, paths);
                    AddItem(builder, _controller.UnsubscribeCommand, paths);
                    AddItem(builder, _controller.LockCommand, paths);
                }
                else
                {
                    AddItem(builder, _controller.CommitCommand, paths);
                    AddItem(builder, _controller.GetLatestVersionCommand, paths);
                    AddItem(builder, _controller.SubscribeCommand, paths);
                    AddItem(builder, _controller.UnsubscribeCommand, paths);
                }

                // These three close every Unix branch except the empty-path case, which returned
                // above.
                AddItem(builder, _controller.CopyLinkCommand, paths);
                AddItem(builder, _controller.FreezeCommand, paths);
                AddItem(builder, _controller.UnfreezeCommand, paths);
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

            AddItem(builder, _controller.CopyLinkCommand, paths);
            AddItem(builder, _controller.FreezeCommand, paths);
            AddItem(builder, _controller.UnfreezeCommand, paths);

            // Extensions add their items after the built-in ones; this line is reached only
            // outside Unix.
            _extensionContextMenuFiller.Fill(builder, paths, _controller);
        }

        /// <summary>
        /// When a submenu's own command is invisible, AddSubmenuItem returns null, and neither
        /// predefined commands nor templates are added for it. Predefined commands come first, then
        /// the template tree.
        /// </summary>
        private void AddAttachToCommands(IPilotStorageMenuBuilder builder, List<PathInfo> paths)
        {
            var predefinedTaskCommands = _controller.GetTaskCommands().ToList();
            
            var tasksSubmenuBuilder = AddSubmenuItem(builder, _controller.AttachToSimpleTaskSubMenuCommand, paths);
            if (tasksSubmenuBuilder != null)
            {
                if (predefinedTaskCommands.Any())
                {
                    foreach (var command in predefinedTaskCommands)
                    {
                        AddItem(tasksSubmenuBuilder, command, paths);
                    }
                }

                AddTaskTemplatesTree(false, tasksSubmenuBuilder, paths);
            }

            var workflowsSubmenuBuilder = AddSubmenuItem(builder, _controller.AttachToWorkflowSubMenuCommand, paths);
            var predefinedWorkflowCommands = _controller.GetWorkflowCommands().ToList();

            if (workflowsSubmenuBuilder != null)
            {
                foreach (var command in predefinedWorkflowCommands)
                {
                    AddItem(workflowsSubmenuBuilder, command, paths);
                }

                AddTaskTemplatesTree(true, workflowsSubmenuBuilder, paths);
            }
        }

        private void AddTaskTemplatesTree(bool isForWorflows, IPilotStorageMenuBuilder tasksSubmenuBuilder, List<PathInfo> paths)
        {
            // Only templates whose TypeId is one of the root workflow types (for workflows) or
            // root task types (for tasks) reach BuildTree.
            var knownTaskTypes = new HashSet<int>((isForWorflows ? _context.TaskTypesService.RootWorkflowTypes : _context.TaskTypesService.RootTaskTypes).Select(x => x.Id));
            var templatesTree = (from template in _taskTemplatesProvider.GetTemplates()
                                 where knownTaskTypes.Contains(template.Value.TypeId)
                                 select template)
                                .BuildTree();

            // The root folder command is added only when the filtered tree has content, and it
            // comes before any folder or template entry.
            if (!templatesTree.IsEmpty())
            {
                if (isForWorflows)
                {
                    AddItem(tasksSubmenuBuilder, new WorkflowTemplateFolderCommand(WorkflowTemplateFolderRootId), paths);
                }
                else
                {
                    AddItem(tasksSubmenuBuilder, new TaskTemplateFolderCommand(TaskTemplateFolderRootId, null), paths);
                }
            }

            PopulateTemplatesCore(templatesTree, tasksSubmenuBuilder, paths);
        }

        /// <summary>
        /// Runs the recursive fill with one shared counter. If the counter reached the total cap,
        /// it passes int.MaxValue as the level count to force an overflow entry for the root
        /// folder.
        /// </summary>
        public void PopulateTemplatesCore(TemplateFolder templatesTree, IPilotStorageMenuBuilder tasksSubmenuBuilder, List<PathInfo> paths)
        {
            var total = 0;
            PopulateTemplatesCoreRecursive(templatesTree, tasksSubmenuBuilder, paths, ref total);

            if (total >= TOTAL_MAX_COMMANDS_COUNT)
            {
                AddMoreCommand(templatesTree, tasksSubmenuBuilder, paths, int.MaxValue, ref total);
            }
        }

        /// <summary>
        /// Adds subfolders first, then templates, each subfolder becoming a nested submenu filled
        /// recursively. commandsCount counts this level only, while total is shared by reference
        /// across all levels, so a deep branch can use up the budget left for later siblings.
        /// </summary>
        private void PopulateTemplatesCoreRecursive(TemplateFolder folder, IPilotStorageMenuBuilder tasksSubmenuBuilder, List<PathInfo> paths, ref int total)
        {
            var commandsCount = 0;
            foreach (var kvp in folder.Subfolders)
            {
                var command = new TaskTemplateFolderCommand(kvp.Value.Id, kvp.Key);

                // Stops this level when the total cap is hit, or when seven entries are already
                // here, in which case AddMoreCommand has just added the overflow entry. Example: a
                // folder with 10 templates shows 7 templates, a separator and the overflow entry,
                // and total grows by 9.
                if (total >= TOTAL_MAX_COMMANDS_COUNT || AddMoreCommand(folder, tasksSubmenuBuilder, paths, commandsCount, ref total))
                {
                    return;
                }

                var submenu = AddSubmenuItem(tasksSubmenuBuilder, command, paths);
                // Counted even when the subfolder command was invisible and no submenu was
                // created.
                ++total;
                ++commandsCount;

                // Recursion is skipped when no submenu was created or when this entry reached the
                // cap.
                if (submenu != null && total < TOTAL_MAX_COMMANDS_COUNT)
                {
                    PopulateTemplatesCoreRecursive(kvp.Value, submenu, paths, ref total);
                }
            }

            foreach (var template in folder.Templates)
            {
                if (total >= TOTAL_MAX_COMMANDS_COUNT || AddMoreCommand(folder, tasksSubmenuBuilder, paths, commandsCount, ref total))
                {
                    return;
                }

                var command = new NewTaskFromTemplateCommand(template, _storage, _context);
                // A new command object is made for each template and registered with the
                // controller before its item is added.
                _controller.RegisterCommand(command);
                AddItem(tasksSubmenuBuilder, command, paths);
                ++total;
                ++commandsCount;
            }
        }

        /// <summary>
        /// While the level holds fewer than seven entries, it returns false and changes nothing.
        /// Otherwise it returns true. It also appends a separator at the end, registers an
        /// AttachToSelectedTemplateCommand for the folder, adds it and raises total by 2, unless
        /// the submenu already ends with an overflow item.
        /// </summary>
        private bool AddMoreCommand(TemplateFolder folder, IPilotStorageMenuBuilder tasksSubmenuBuilder, List<PathInfo> paths, int commandsCount, ref int total)
        {
            if (commandsCount >= MAX_COMMANDS_COUNT)
            {
                // A last item whose name has this prefix counts as an existing overflow entry, so
                // a second call for the same submenu, such as the one from PopulateTemplatesCore,
                // adds nothing.
                if (tasksSubmenuBuilder.Items.Any() && tasksSubmenuBuilder.Items.Last().Name.StartsWith("selectTemplateToAttachCommand_"))
                {
                    return true;
                }

                tasksSubmenuBuilder.AddSeparator(tasksSubmenuBuilder.Items.Count());
                var command = new AttachToSelectedTemplateCommand(folder, _storage, _context);
                _controller.RegisterCommand(command);
                total += 2;
                AddItem(tasksSubmenuBuilder, command, paths);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The caption, icon and enabled state are all computed by the command for the current
        /// selection on each call.
        /// </summary>
        private void AddItem(IPilotStorageMenuBuilder builder, IPilotStorageCommand command, List<PathInfo> paths)
        {
            if (!command.IsVisible(paths))
            {
                return;
            }

            builder
                .AddItem(command.CommandName)
                .WithCommand(command.CommandId)
                .WithHeader(command.GetCaption(paths))
                .WithIcon16X16(command.GetIcon16X16(paths))
                .WithIsEnabled(command.IsEnabled(paths));
        }

        /// <summary>
        /// Like AddItem, but it returns the builder of a new submenu under the item, or null when
        /// the command is invisible; callers use null to skip filling the submenu.
        /// </summary>
        private IPilotStorageMenuBuilder AddSubmenuItem(IPilotStorageMenuBuilder builder, IPilotStorageCommand command, List<PathInfo> paths)
        {
            if (!command.IsVisible(paths))
            {
                return null;
            }

            return 
                builder
                .AddItem(command.CommandName)
                .WithCommand(command.CommandId)
                .WithHeader(command.GetCaption(paths))
                .WithIcon16X16(command.GetIcon16X16(paths))
                .WithIsEnabled(command.IsEnabled(paths))
                .CreateSubmenu();
        }
    }
}
