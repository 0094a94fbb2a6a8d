/*
 * An attached ICommand for any FrameworkElement. A non-null assignment subscribes to the element's
 * PreviewMouseLeftButtonUp, and the command runs only when the release happens inside a
 * ListViewItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Tools
{
    /// <summary>
    /// Создано для обработки клика по Grid'у, встроенному в виртуализированный список
    /// в шаблоне элемента подсказки
    /// </summary>
    internal class ListViewItemClickTrigger
    {
        public static readonly DependencyProperty ItemClickCommandProperty = DependencyProperty.RegisterAttached(
            name: "ItemClickCommand",
            propertyType: typeof(ICommand),
            ownerType: typeof(ListViewItemClickTrigger),
            defaultMetadata: new PropertyMetadata(null, OnItemClickCommandChanged));

        private static void OnItemClickCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = sender as FrameworkElement;
            var command = e.NewValue as ICommand;
            // Non-element targets and null commands are ignored, with no subscription made.
            if (grid == null || command == null)
                return;

            grid.PreviewMouseLeftButtonUp += (s, a) =>
                                             {
                                                 var listViewItem =
                                                     (a.OriginalSource as DependencyObject)?.FindParent<ListViewItem>();

                                                 if (listViewItem != null)
                                                     command.Execute(null);
                                             };
        }

        public static void SetItemClickCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(ItemClickCommandProperty, value);
        }

        public static ICommand GetItemClickCommand(DependencyObject element)
        {
            return (ICommand) element.GetValue(ItemClickCommandProperty);
        }
    }
}
