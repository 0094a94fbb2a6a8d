using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.TasksNext.Dialogs;
using Welletec.Pilot.Client.TasksNext.TasksListBase;
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// Task templates: their folder tree for menus, the objects a template holds (the task or
    /// workflow, its stages and their tasks, each a change of the template), and filling a new task
    /// or workflow dialog from a template. A template menu item runs the given command with the
    /// template's value as its parameter.
    /// </summary>
    internal static class TemplateFiller
    {
        /// <summary>
        /// More entries than this on one menu level end in an item that opens the templates of
        /// that folder in the template picker.
        /// </summary>
        private const int MAX_MENU_ITEMS_COUNT = 7;

        /// <summary>
        /// Sorts the templates into folders by their path; folders are sorted by name, templates
        /// keep their order.
        /// </summary>
        public static TemplateFolder BuildTree(IEnumerable<Template> templates)
        {
            var root = new TemplateFolder(string.Empty, Guid.Empty);
            foreach (var template in templates)
            {
                var folder = root;
                var path = template.Path?.ToList() ?? new List<string>();
                for (var i = 0; i < path.Count; i++)
                {
                    if (!folder.Subfolders.TryGetValue(path[i], out var subfolder))
                    {
                        // Only the template's own folder has an id known here.
                        subfolder = new TemplateFolder(path[i], i == path.Count - 1 ? template.FolderId : Guid.Empty);
                        folder.Subfolders.Add(path[i], subfolder);
                    }
                    folder = subfolder;
                }
                folder.Templates.Add(template);
            }
            return root;
        }

        /// <summary>
        /// Adds the templates of the types the filter accepts to a context menu, one submenu a
        /// folder.
        /// </summary>
        public static void AddTaskTemplates(IContextMenuBuilder menu, ITaskTemplatesProvider templatesProvider, IProjectionsRepository repository,
            Predicate<INType> typeFilter, IViewModelContext viewModelContext, ICommand command)
        {
            var tree = BuildTree(templatesProvider.GetTemplates().FilterByType(repository, typeFilter));
            if (tree.IsEmpty())
                return;

            menu.AddSeparator();
            AddFolder(menu, tree, repository, viewModelContext, command);
        }

        /// <summary>
        /// Adds the templates of the types the filter accepts to a toolbar menu, one submenu a
        /// folder.
        /// </summary>
        public static void AddTaskTemplates(IToolbarBuilder builder, ITaskTemplatesProvider templatesProvider, IProjectionsRepository repository,
            Predicate<INType> typeFilter, IViewModelContext viewModelContext, ICommand command)
        {
            var tree = BuildTree(templatesProvider.GetTemplates().FilterByType(repository, typeFilter));
            if (tree.IsEmpty())
                return;

            builder.AddSeparator();
            AddFolder(builder, tree, repository, command);
        }

        /// <summary>
        /// The objects of the template whose parent is the given object, in the order the template
        /// lists them.
        /// </summary>
        public static IEnumerable<DObject> LoadChildren(TemplateValue templateValue, DObject parent)
        {
            return templateValue.Changes
                .Where(x => x.New != null && x.New.ParentId == parent.Id)
                .Select(x => x.New)
                .ToList();
        }

        /// <summary>
        /// The objects attached to a task of a template.
        /// </summary>
        public static IEnumerable<Guid> GetAttachments(DObject item)
        {
            return item.Relations
                .Where(x => x.Type == RelationType.TaskAttachments || x.Type == RelationType.TaskInitiatorAttachments)
                .Select(x => x.TargetId)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Fills a new task's card from the template's task (its attributes but the excluded ones)
        /// and attaches the template's attachments.
        /// </summary>
        public static void Fill(TemplateValue template, CreateNextTaskDialogViewModel viewModel, HashSet<string> excludedAttributes)
        {
            var root = GetRoot(template);
            if (root == null)
                return;

            FillCard(viewModel.ObjectCardViewModel, root, excludedAttributes);
            var attachments = GetAttachments(root).ToList();
            if (attachments.Any())
                viewModel.AttachmentsManager.LoadAttachments(attachments);
        }

        /// <summary>
        /// Fills a new workflow's card from the template's workflow (its attributes but the
        /// excluded ones) and attaches the template's attachments.
        /// </summary>
        public static void Fill(TemplateValue template, WorkflowDialogViewModel viewModel, HashSet<string> excludedAttributes)
        {
            var root = GetRoot(template);
            if (root == null)
                return;

            FillCard(viewModel.WorkflowCardViewModel, root, excludedAttributes);
            var attachments = GetAttachments(root).ToList();
            if (attachments.Any())
                viewModel.SetAttachments(attachments);
        }

        /// <summary>
        /// The template's own task or workflow: the new object of its type.
        /// </summary>
        private static DObject GetRoot(TemplateValue template)
        {
            return template.Changes.FirstOrDefault(x => x.New != null && x.New.TypeId == template.TypeId)?.New;
        }

        private static void FillCard(ObjectCardViewModel card, DObject item, HashSet<string> excludedAttributes)
        {
            foreach (var attribute in item.Attributes)
            {
                if (excludedAttributes.Contains(attribute.Key))
                    continue;

                card.SetAutoFillValue(attribute.Key, attribute.Value?.Value);
            }
            card.OnFinalizeFillingFromTemplate(item);
        }

        private static void AddFolder(IContextMenuBuilder menu, TemplateFolder folder, IProjectionsRepository repository,
            IViewModelContext viewModelContext, ICommand command)
        {
            var count = 0;
            foreach (var subfolder in folder.Subfolders.Values)
            {
                if (AddMoreItem(menu, folder, viewModelContext, command, count++))
                    return;

                var submenu = menu.AddItem("miTemplateFolder" + count)
                    .WithHeader(subfolder.Name)
                    .WithIcon(Icons.Instance.FolderIcon)
                    .CreateSubMenu();
                AddFolder(submenu, subfolder, repository, viewModelContext, command);
            }

            foreach (var template in folder.Templates)
            {
                if (AddMoreItem(menu, folder, viewModelContext, command, count++))
                    return;

                menu.AddItem("miTemplate" + count)
                    .WithHeader(template.Name)
                    .WithIcon(TypeIconConverter.Convert(repository.GetType(template.Value.TypeId), repository.GetMetadataVersion()))
                    .WithCommand(command)
                    .WithCommandParameter(template.Value);
            }
        }

        private static void AddFolder(IToolbarBuilder builder, TemplateFolder folder, IProjectionsRepository repository, ICommand command)
        {
            var count = 0;
            foreach (var subfolder in folder.Subfolders.Values)
            {
                var current = subfolder;
                var item = builder.AddMenuItem("tbiTemplateFolder" + count++);
                item.WithHeader(current.Name).WithIcon(Icons.Instance.FolderIcon);
                item.SubmenuRequested += (s, e) => AddFolder(e.Builder, current, repository, command);
            }

            foreach (var template in folder.Templates)
            {
                builder.AddButtonItem("tbiTemplate" + count++)
                    .WithHeader(template.Name)
                    .WithIcon(TypeIconConverter.Convert(repository.GetType(template.Value.TypeId), repository.GetMetadataVersion()))
                    .WithCommand(command)
                    .WithCommandParameter(template.Value);
            }
        }

        /// <summary>
        /// Once a level is full, its last item opens the folder's templates in the template
        /// picker, and the chosen template runs the command.
        /// </summary>
        private static bool AddMoreItem(IContextMenuBuilder menu, TemplateFolder folder, IViewModelContext viewModelContext, ICommand command, int count)
        {
            if (count < MAX_MENU_ITEMS_COUNT)
                return false;

            menu.AddSeparator();
            menu.AddMoreItem("miMoreTemplates")
                .WithHeader(Properties.Resources.MoreTemplatesToSelectCommand)
                .WithCommand(new CommandWithTemplateSelection())
                .WithCommandParameter(new CommandWithTemplateSelectionParam(folder, viewModelContext, command));
            return true;
        }
    }
}
