using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Tests
{
    /// <summary>
    /// A task or workflow saved as a template: the text stored in the template object's attribute.
    /// </summary>
    public class TaskTemplateTests
    {
        [Fact]
        public void WorkflowTemplateKeepsItsChangesAndIsTypedByTheWorkflow()
        {
            var types = new Dictionary<int, INType>
            {
                [10] = new MType { Id = 10, Name = "workflow_common" },
                [11] = new MType { Id = 11, Name = "stage_common" },
                [12] = new MType { Id = 12, Name = "task_simple" }
            };
            var parentTask = new DObject { Id = Guid.NewGuid(), TypeId = 12 };
            var workflow = new DObject { Id = Guid.NewGuid(), TypeId = 10, ParentId = parentTask.Id };
            var stage = new DObject { Id = Guid.NewGuid(), TypeId = 11, ParentId = workflow.Id };
            var task = new DObject { Id = Guid.NewGuid(), TypeId = 12, ParentId = stage.Id };
            task.Attributes["title"] = "Check the drawing";
            var changedParent = parentTask.Clone();
            changedParent.Children.Add(new DChild { ObjectId = workflow.Id, TypeId = 10 });

            // The existing parent task changes too (it gets the workflow as a child), and a stage
            // comes first: the root is still the new workflow.
            var changes = new INChange[]
            {
                new DChange(null, stage), new DChange(parentTask, changedParent), new DChange(null, task), new DChange(null, workflow)
            };
            var text = TaskTemplateSerializer.Serialize(changes, types);
            var template = TaskTemplateSerializer.Deserialize(text);

            Assert.Equal(10, template.TypeId);
            Assert.Equal(changes.Select(x => x.New.Id), template.Changes.Select(x => x.New.Id));
            Assert.Null(template.Changes[0].Old);
            Assert.Equal("Check the drawing", template.Changes[2].New.Attributes["title"].Value);

            // A plain task: the new task is the root.
            var single = TaskTemplateSerializer.Deserialize(TaskTemplateSerializer.Serialize(new INChange[] { new DChange(null, task) }, types));
            Assert.Equal(12, single.TypeId);
        }
    }
}
