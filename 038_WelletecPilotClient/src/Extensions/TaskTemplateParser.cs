/*
 * Turns a serialized task template into a three-level tree of PluginTaskTemplateItem: the root
 * task, its stages, and each stage's tasks. Parse deserializes the string and takes as root the
 * new object of the first change whose type matches the template's type. It then builds the stages
 * and tasks from children loaded through TemplateFiller. Any exception along the way yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.PluginObjects.CrossDomainObjects;

namespace Welletec.Pilot.Client.Extensions
{
    public class TaskTemplateParser : ITaskTemplateParser, IDisposable
    {
        public ITaskTemplateItem Parse(string stringTemplateValue)
        {
            try
            {
                var templateValue = TaskTemplateSerializer.Deserialize(stringTemplateValue);
                // First throws when no change matches the template type, and the catch turns that
                // into a null result.
                var rootItem = templateValue.Changes.First(x => x.New.TypeId == templateValue.TypeId).New;
                return new PluginTaskTemplateItem
                {
                    TypeId = templateValue.TypeId,
                    Children = PopulateStages(templateValue, rootItem).ToArray(),
                    Attributes = rootItem.Attributes.ToDictionary(x => x.Key, x => x.Value.Value),
                    Attachments = TemplateFiller.GetAttachments(rootItem).ToArray()
                };
            }
            catch(Exception)
            {
                return null;
            }
        }

        private IEnumerable<ITaskTemplateItem> PopulateStages(TemplateValue templateValue, DObject rootItem)
        {
            var result = new List<ITaskTemplateItem>();
            var stageItems = TemplateFiller.LoadChildren(templateValue, rootItem);
            foreach (var stageItem in stageItems)
            {
                var stage = new PluginTaskTemplateItem
                {
                    TypeId = stageItem.TypeId,
                    Children = PopulateStageTasks(templateValue, stageItem).ToArray(),
                    Attributes = new Dictionary<string, object> {},
                    Attachments = new Guid[0]
                };

                result.Add(stage);
            }

            return result;
        }

        private IEnumerable<ITaskTemplateItem> PopulateStageTasks(TemplateValue templateValue, DObject stageItem)
        {
            var result = new List<ITaskTemplateItem>();
            var taskItems = TemplateFiller.LoadChildren(templateValue, stageItem);
            foreach (var taskItem in taskItems)
            {
                var task = new PluginTaskTemplateItem
                {
                    TypeId = taskItem.TypeId,
                    Children = new ITaskTemplateItem[0],
                    Attributes = taskItem.Attributes.ToDictionary(x => x.Key, x => x.Value.Value),
                    Attachments = TemplateFiller.GetAttachments(taskItem).ToArray()
                };

                result.Add(task);
            }

            return result;
        }

        /// <summary>
        /// Nothing is held, so Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
