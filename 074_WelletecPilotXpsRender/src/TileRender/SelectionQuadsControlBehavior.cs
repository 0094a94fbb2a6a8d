/*
 * Attached Selection property for SelectionQuadsControl. On every change the control's quads are
 * cleared and, when the new selection is on the control's page, set again from it.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class SelectionQuadsControlBehavior
    {
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.RegisterAttached(
            "Selection", 
            typeof(Selection), 
            typeof(SelectionQuadsControlBehavior), 
            new PropertyMetadata(null, OnSelectionChanged));

        public static void SetSelection(DependencyObject element, Selection value)
        {
            element.SetValue(SelectionProperty, value);
        }

        public static Selection GetSelection(DependencyObject element)
        {
            return (Selection)element.GetValue(SelectionProperty);
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to any element that is not a
            // SelectionQuadsControl.
            var control = (SelectionQuadsControl)d;
            // Clearing first means a null selection, or one on another page, leaves the control
            // empty.
            control.ClearSelectionQuads();

            var newValue = (Selection)e.NewValue;
            if (newValue != null)
            {
                if (control.PageIndex == newValue.PageIndex)
                {
                    // The last argument is true only for selections that are not search matches.
                    control.SetSelectionQuads(newValue.Quads, newValue.SelectedArea, !newValue.IsSearchMatch);
                }
            }
        }
    }
}
