/*
 * Sorts task templates by Name with NaturalComparer for the menu that creates a task from a
 * template.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Client.TasksNext.Templates
{
    /// <summary>
    /// Класс вспомогательный для меню "создание задачи по шаблону"
    /// </summary>
    public static class TaskTemplateContextMenu
    {
        public static IEnumerable<Template> SortTemplatesByName(IEnumerable<Template> templates)
        {
            // ToList runs the sort once, so callers that enumerate the result several times do not
            // sort again.
            templates = templates.OrderBy(x => x.Name, new NaturalComparer()).ToList();
            return templates;
        }
    }
}
