/*
 * Provides context-menu helpers for task templates, including a name sort for template lists.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Commands;

namespace Welletec.Pilot.Client.Tasks.TaskTemplates
{
    public static class TaskTemplateContextMenu
    {
        public static void WithCreateFromTemplateItem(this IContextMenuBuilder contextMenu, ITaskTemplateViewModel viewModel, string commandHeader, IEnumerable<IObject> selected)
        {
        }

        public static IEnumerable<Template> SortTemplatesByName(IEnumerable<Template> templates)
        {
            // Names are compared with NaturalComparer, and ToList fixes the order at once, so a
            // lazy source is read only here; a null source throws ArgumentNullException.
            templates = templates.OrderBy(x => x.Name, new NaturalComparer()).ToList();
            return templates;
        }
    }
}
