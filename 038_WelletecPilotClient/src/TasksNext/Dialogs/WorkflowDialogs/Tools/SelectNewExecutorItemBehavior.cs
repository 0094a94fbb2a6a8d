/*
 * Attached property that, when a stage index is set on a StagesListView, selects and scrolls to
 * that stage's new-executor input row.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Stages;
using Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Workflow;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Tools
{
    internal class SelectNewExecutorItemBehavior
    {
        public static readonly DependencyProperty StageIndexProperty =
            DependencyProperty.RegisterAttached("StageIndex", typeof(long?), typeof(SelectNewExecutorItemBehavior),
                new PropertyMetadata(null, OnStageIndexChanged));

        public static void SetStageIndex(DependencyObject element, long? value)
        {
            element.SetValue(StageIndexProperty, value);
        }

        public static long? GetStageIndex(DependencyObject element)
        {
            return (long?)element.GetValue(StageIndexProperty);
        }

        /// <summary>
        /// Only a StagesListView sender is acted on. The first NewWorkflowExecutorItem whose
        /// manager's Index matches is chosen, and the cast assumes each such manager is a
        /// WorkflowStageViewModel. If nothing matches, the selection is left alone. The callback
        /// fires only when the value changes, so setting the same index again does nothing.
        /// </summary>
        private static void OnStageIndexChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var listView = sender as StagesListView;
            var stageIndexToSelect = e.NewValue as long?;

            var newExecutorInput = listView?.Items
                .OfType<NewWorkflowExecutorItem>()
                .FirstOrDefault(x => ((WorkflowStageViewModel)x.OrgUnitsListManager).Index == stageIndexToSelect);

            if (newExecutorInput == null)
                return;

            // Selection and scrolling are queued at Background priority, so they run after pending
            // higher-priority dispatcher work such as layout and rendering.
            listView.Dispatcher.RunAsync(() =>
            {
                listView.SelectedItem = newExecutorInput;
                listView.ScrollIntoView(newExecutorInput);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
