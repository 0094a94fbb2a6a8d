 /*
  * Declares general-purpose attached properties that XAML can set on any element: a view model, an
  * object being edited, an inherited value and a text string. Each defaults to null and has the
  * usual static Get/Set pair. Only Inherited flows down the element tree; the others apply just to
  * the element they are set on.
  */
 using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class Attached
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached("ViewModel", typeof(object),
            typeof(Attached), new PropertyMetadata(null));

        public static object GetViewModel(DependencyObject obj)
        {
            return obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, object value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty EditingObjectProperty =
            DependencyProperty.RegisterAttached("EditingObject", typeof(object),
            typeof(Attached), new PropertyMetadata(null));

        public static object GetEditingObject(DependencyObject obj)
        {
            return obj.GetValue(EditingObjectProperty);
        }

        public static void SetEditingObject(DependencyObject obj, object value)
        {
            obj.SetValue(EditingObjectProperty, value);
        }

        /// <summary>
        /// Because the property inherits, a value set on a container can be read through
        /// GetInherited on every descendant that has no value of its own. One assignment can
        /// therefore feed a whole subtree.
        /// </summary>
        public static readonly DependencyProperty InheritedProperty =
            DependencyProperty.RegisterAttached("Inherited", typeof(object), typeof(Attached),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static object GetInherited(DependencyObject obj)
        {
            return obj.GetValue(InheritedProperty);
        }

        public static void SetInherited(DependencyObject obj, object value)
        {
            obj.SetValue(InheritedProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string),
            typeof(Attached), new PropertyMetadata(null));

        public static string GetText(DependencyObject obj)
        {
            // The cast cannot fail, because the registration only accepts string values. An unset
            // property reads as null.
            return (string)obj.GetValue(TextProperty);
        }
        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }
    }
}
