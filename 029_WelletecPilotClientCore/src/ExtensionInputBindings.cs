/*
 * Lets XAML attach a collection of ExtensionInputBinding objects to an element. Each time the
 * attached value is replaced, the element's InputBindings are rebuilt to hold every other kind of
 * binding plus the new collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Welletec.Pilot.ClientCore
{
    public class ExtensionInputBindings
    {
        public static readonly DependencyProperty BindingsProperty = DependencyProperty.RegisterAttached(
            "Bindings", typeof(ObservableCollection<ExtensionInputBinding>), typeof(ExtensionInputBindings),
            new PropertyMetadata(null, BindingsPropertyChanged));

        public static void SetBindings(DependencyObject element, ObservableCollection<ExtensionInputBinding> value)
        {
            element.SetValue(BindingsProperty, value);
        }

        public static ObservableCollection<ExtensionInputBinding> GetBindings(DependencyObject element)
        {
            return (ObservableCollection<ExtensionInputBinding>)element.GetValue(BindingsProperty);
        }

        /// <summary>
        /// Reacts only to replacing the collection, not to items added to or removed from the same
        /// ObservableCollection later. The sender is cast to FrameworkElement, so attaching the
        /// property to any other DependencyObject throws InvalidCastException.
        /// </summary>
        private static void BindingsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var newValue = (ObservableCollection<ExtensionInputBinding>)e.NewValue;

            // Non-extension bindings are copied out before Clear so they survive. Bindings from a
            // previous value are dropped because they are ExtensionInputBinding, and a null new
            // value leaves only the copied bindings.
            var bindings = new List<System.Windows.Input.InputBinding>();
            foreach (var binding in element.InputBindings.OfType<System.Windows.Input.InputBinding>())
            {
                if (!(binding is ExtensionInputBinding))
                {
                    bindings.Add(binding);
                }
            }
            element.InputBindings.Clear();
            element.InputBindings.AddRange(bindings);

            if (newValue != null)
            {
                element.InputBindings.AddRange(newValue);
            }
        }
    }
}
