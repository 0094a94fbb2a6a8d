/*
 * Image control whose nullable TaskKind property drives what it shows. Each non-null change sets
 * Source from TaskKindToImageConverter and sets the automation help text to the enum name, for
 * example Agreement. Setting null returns early, so the previous image and help text stay in
 * place.
 */
using System.Windows;
using System.Windows.Automation;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks.TaskNode.TaskNodeControls
{
    class TaskKindImage : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty TaskKindProperty =
            DependencyProperty.Register(nameof(TaskKind), typeof(TaskKind?), typeof(TaskKindImage), new PropertyMetadata(null, OnTaskKindChanged));

        public TaskKind? TaskKind
        {
            get => (TaskKind?)GetValue(TaskKindProperty);
            set => SetValue(TaskKindProperty, value);
        }

        private static void OnTaskKindChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
                return;

            var taskKindImage = (TaskKindImage)sender;
            var taskKind = (TaskKind)e.NewValue;
            
            taskKindImage.Source = TaskKindToImageConverter.Convert(taskKind);
            taskKindImage.SetValue(AutomationProperties.HelpTextProperty, taskKind.ToString());
        }
    }
}
