/*
 * Walks the task template tree depth-first from DObject.TaskTemplateRootId and rewrites every node
 * of the task template type with LastChange set to -1. An explicit stack replaces recursion.
 * Children are pushed whatever their type, so templates under folders of other types are still
 * reached. An id with no stored object is popped and skipped, and its subtree is never visited. If
 * the metadata or the template type is missing, the script ends with no writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20190828 : UpdateDatabaseScript
    {
        public override long Version { get { return 20190828; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var metadataSelector = new MetadataSelector(connection))
            using (var updater = new ObjectUpdater(connection)) 
            using (var selector = new ObjectSelector(connection))
            {
                var metadata = metadataSelector.Select();
                if (metadata == null)
                    return;
                var template = metadata.Types.FirstOrDefault(x => x.Name == "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5");
                if (template == null)
                    return;
                var templates = new Stack<Guid>();
                templates.Push(DObject.TaskTemplateRootId);
                while (templates.Any())
                {
                    var templateObject = selector.Select(templates.Pop());
                    if (templateObject == null)
                        continue;
                    if (templateObject.TypeId == template.Id)
                    {
                        templateObject.LastChange = -1;
                        updater.Update(templateObject);
                    }
                    foreach (var child in templateObject.Children)
                    {
                        templates.Push(child.ObjectId);
                    }
                }
            }            
        }
    }
}
