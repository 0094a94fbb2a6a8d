/*
 * Lets a TaskMessagesViewModel scroll a ScrollViewer to its end without referring to the control.
 * Setting the attached TaskMessagesViewModel property on a ScrollViewer wraps that viewer in an
 * adapter and gives the adapter to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Tasks
{
    internal class ScrollViewAdapter : IScrollView
    {
        public static readonly DependencyProperty TaskMessagesViewModelProperty =
            DependencyProperty.RegisterAttached("TaskMessagesViewModel",
                typeof (TaskMessagesViewModel), typeof (ScrollViewAdapter), new PropertyMetadata(null, OnTaskMessagesViewModelChanged));

        private readonly ScrollViewer _scrollViewer;

        public ScrollViewAdapter(ScrollViewer scrollViewer)
        {
            _scrollViewer = scrollViewer;
        }

        public void ScrollToEnd()
        {
            _scrollViewer.ScrollToEnd();
        }

        public static TaskMessagesViewModel GetTaskMessagesViewModel(DependencyObject obj)
        {
            return (TaskMessagesViewModel)obj.GetValue(TaskMessagesViewModelProperty);
        }

        public static void SetTaskMessagesViewModel(DependencyObject obj, TaskMessagesViewModel value)
        {
            obj.SetValue(TaskMessagesViewModelProperty, value);
        }

        /// <summary>
        /// Setting the property to null changes nothing, so the previous view model keeps its
        /// adapter. Attaching the property to any element that is not a ScrollViewer fails the
        /// cast.
        /// </summary>
        private static void OnTaskMessagesViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as TaskMessagesViewModel;
            if (viewModel != null)
                viewModel.ScrollView = new ScrollViewAdapter((ScrollViewer)d);
        }
    }
}
