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
using ITaskTemplatesProvider = Welletec.Pilot.ProjectionsRepository.ITaskTemplatesProvider;

namespace Welletec.Pilot.Client.TasksNext
{
    /// <summary>
    /// Task templates: their folder tree for menus, the objects a template holds (the task or
    /// workflow, its stages and their tasks, each a change of the template), and filling a new task
    /// or workflow dialog from a template. A template menu item runs the given command with the
    /// template's value as its parameter; every template of a folder is listed. Filling a dialog
    /// from a template is in TemplateFiller.Fill.cs.
    /// </summary>
    internal static partial class TemplateFiller
    {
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
        /// folder. The context is taken in the form the callers pass it; listing needs none.
        /// </summary>
        public static void AddTaskTemplates(IContextMenuBuilder menu, ITaskTemplatesProvider templatesProvider, IProjectionsRepository repository,
            Predicate<INType> typeFilter, IViewModelContext viewModelContext, ICommand command)
        {
            var tree = BuildTree(templatesProvider.GetTemplates().FilterByType(repository, typeFilter));
            if (tree.IsEmpty())
                return;

            menu.AddSeparator();
            AddFolder(menu, tree, repository, command);
        }

        /// <summary>
        /// Adds the templates of the types the filter accepts to a toolbar menu, one submenu a
        /// folder. The context is taken in the form the callers pass it; listing needs none.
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

        private static void AddFolder(IContextMenuBuilder menu, TemplateFolder folder, IProjectionsRepository repository, ICommand command)
        {
            var count = 0;
            foreach (var subfolder in folder.Subfolders.Values)
            {
                var submenu = menu.AddItem("miTemplateFolder" + count++)
                    .WithHeader(subfolder.Name)
                    .WithIcon(Icons.Instance.FolderIcon)
                    .CreateSubMenu();
                AddFolder(submenu, subfolder, repository, command);
            }

            foreach (var template in folder.Templates)
            {
                menu.AddItem("miTemplate" + count++)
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
    }
}
