/*
 * Runs a command on a double-click in a GenericListView, passing the DataContext of the element
 * under the pointer.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;


namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
	public class ListViewDoubleClickBehavior
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand),
			typeof(ListViewDoubleClickBehavior), new PropertyMetadata(null, OnCommandChanged));

		public static void SetCommand(DependencyObject element, ICommand value)
		{
			element.SetValue(CommandProperty, value);
		}

		public static ICommand GetCommand(DependencyObject element)
		{
			return (ICommand)element.GetValue(CommandProperty);
		}

		private static void OnCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var target = sender as GenericListView;
			var command = e.NewValue as ICommand;

			if (target == null || command == null) 
				return;

			// Removing before adding keeps one subscription when Command is set again. Setting it
			// to null leaves the handler attached, and the handler then finds no command and
			// returns.
			target.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
			target.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
		}

		private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only the second click counts: a ClickCount of 3 from a triple-click is ignored, as
			// is a press while the right button is held.
			if (e.ClickCount != 2 || e.RightButton == MouseButtonState.Pressed)
				return;

			var target = sender as GenericListView;
			if (target == null) return;

			// The command is read at click time, so a replaced command applies without
			// resubscribing.
			var command = target.GetValue(CommandProperty) as ICommand;
			if (command == null) return;

			var arg = (e.OriginalSource as FrameworkElement)?.DataContext;
			if (command.CanExecute(arg))
				command.Execute(arg);
		}
	}
}
