/*
 * Lets the selected executors of the workflow dialog be dragged from one stage to another. The
 * drag source puts the dialog's selected WorkflowExecutorItems in a DataObject under the
 * "WorkflowExecutorItem" format. The preview is the item itself for one, or a count for several.
 * The drop target gets the destination stage's manager from a function. It refuses items already
 * in that stage, positions the stage already has, and any stage that has started. Drop moves each
 * item into the destination stage and then recomputes that stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.VisualElements.Tools.DragAndDrop;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow
{
    /// <summary>
    /// Источник перетаскивания для выбранных исполнителей
    /// </summary>
    internal class SelectedExecutorsDragSource : IDragSource
    {
        /// <summary>
        /// The dialog whose SelectedExecutors are read each time a drag starts.
        /// </summary>
        private readonly WorkflowViewModel _vm;

        public SelectedExecutorsDragSource(WorkflowViewModel vm)
        {
            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
        }

        public DragData GetData()
        {
            var selection = _vm.SelectedExecutors?.OfType<WorkflowExecutorItem>().ToList();

            // Only a null selection gives no drag data.
            if (selection == null)
                return null;

            var dataObject = new DataObject();
            // The stored List is read back by WorkflowExecutorItemDropTarget under the same format
            // name as an IReadOnlyList, which List implements.
            dataObject.SetData("WorkflowExecutorItem", selection);

            object previewData = GetDragDataPreview(selection);
            return new DragData(dataObject, previewData);
        }

        private object GetDragDataPreview(IList selection)
        {
            // For example, one item previews as itself, while three give a
            // MultipleElementsDragPreview of 3.
            if (selection.Count == 1)
                return selection[0];

            return new MultipleElementsDragPreview(selection.Count);
        }
    }

    internal class WorkflowExecutorItemDropTarget : IDropTarget
    {
        /// <summary>
        /// Called on each preview and drop, so the destination stage is looked up at that moment.
        /// </summary>
        private readonly Func<IWorkflowExecutorsManager> _getExecutorsManager;

        public WorkflowExecutorItemDropTarget(Func<IWorkflowExecutorsManager> getExecutorsManager)
        {
            _getExecutorsManager = getExecutorsManager;
        }

        public PreviewDragDropResult PreviewDrop(IDataObject data)
        {

            var executorsManager = _getExecutorsManager();

            var dragItems = data.GetData("WorkflowExecutorItem") as IReadOnlyList<WorkflowExecutorItem>;
            if (dragItems == null || !dragItems.Any())
                return new PreviewDragDropResult(DragDropEffects.None);

            // Dropping on a stage that any dragged item already belongs to is refused.
            if(dragItems.Any(x => x.WorkflowExecutorsManager == executorsManager))
                return new PreviewDragDropResult(DragDropEffects.None);

            var stageIndex = string.Format(Client.Properties.Resources.StageFormatString, executorsManager.Index);
            // Duplicates are matched by PositionId, and the message names the stage and the first
            // duplicate's title.
            var duplicates = dragItems.Where(item => executorsManager.OrgUnitItems.Any(x => x.PositionId == item.PositionId))
                .ToList();
            if (duplicates.Any())
                return new PreviewDragDropResult(DragDropEffects.None,
                    string.Format(Client.Properties.Resources.DuplicateExecutorStringFormat, stageIndex,
                        duplicates.First().Title));

            // The destination stage and every source stage must not have started.
            if (executorsManager.StageIsStarted() || dragItems.Any(x => x.WorkflowExecutorsManager.StageIsStarted()))
                return new PreviewDragDropResult(DragDropEffects.None, Resources.StageIsAlreadyStarted);

            return new PreviewDragDropResult(DragDropEffects.Copy, string.Format(Resources.MoveToStringFormat, stageIndex));
        }

        public void Drop(IDataObject data)
        {
            var executorsManager = _getExecutorsManager();

            var dragItems = (IReadOnlyList<WorkflowExecutorItem>)data.GetData("WorkflowExecutorItem");
            if (dragItems == null || !dragItems.Any())
                return;

            foreach (var item in dragItems)
            {
                // The item leaves its old stage and that stage is invalidated before the item's
                // manager is switched, so Invalidate runs on the stage it left.
                item.WorkflowExecutorsManager.Items.Remove(item);
                item.WorkflowExecutorsManager.Invalidate();
                item.WorkflowExecutorsManager = executorsManager;
                executorsManager.Items.AddOrgUnitItem(item);
            }

            // The destination is recomputed once, after all items are added.
            executorsManager.Invalidate();
        }
    }
}
