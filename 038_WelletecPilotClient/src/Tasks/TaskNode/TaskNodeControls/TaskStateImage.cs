/*
 * An Image that displays a task State. Setting TaskState swaps the picture, sets the automation
 * help text to the enum name, and attaches a SuperTooltip built from the state's display name,
 * image and description.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Controls;
using System.Windows.Automation;

namespace Welletec.Pilot.Client.Tasks.TaskNode.TaskNodeControls
{
    internal class TaskStateImage : Image
    {
        public static readonly DependencyProperty TaskStateProperty = DependencyProperty.Register(
            "TaskState", typeof(State?), typeof(TaskStateImage),
            new PropertyMetadata(null, OnTaskStateChanged));

        public State? TaskState
        {
            get { return (State?)GetValue(TaskStateProperty); }
            set { SetValue(TaskStateProperty, value); }
        }

        private static void OnTaskStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting the state to null returns early, so the previous image, help text and
            // tooltip stay in place.
            if (e.NewValue == null) return;
            var stateImage = (TaskStateImage)sender;
            var taskState = (State)e.NewValue;
            stateImage.Source = taskState.ToImage();
            stateImage.SetValue(AutomationProperties.HelpTextProperty, taskState.ToString());
            // A new tooltip object is built on every state change rather than updated.
            stateImage.ToolTip = new SuperTooltip
            {
                Header = taskState.ToRepresentationString(),
                Icon = taskState.ToImage(),
                Text = taskState.ToDescriptionString(),
            };
        }
    }
}
