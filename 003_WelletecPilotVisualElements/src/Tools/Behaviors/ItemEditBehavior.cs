using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    /// <summary>
    /// Editing an item in place: the command that starts editing the item under an element, set on
    /// a tree or list and inherited by its items, so a context menu built for an item offers it.
    /// </summary>
    public static class ItemEditBehavior
    {
        public static readonly DependencyProperty EditCommandProperty = DependencyProperty.RegisterAttached(
            "EditCommand", typeof(ICommand), typeof(ItemEditBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetEditCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(EditCommandProperty, value);
        }

        public static ICommand GetEditCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(EditCommandProperty);
        }
    }
}
