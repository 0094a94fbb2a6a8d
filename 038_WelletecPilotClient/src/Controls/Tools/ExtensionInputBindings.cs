/*
 * Lets a collection of extension key bindings be attached to a WPF element. Setting the attached
 * property rebuilds the element's input bindings: the ordinary bindings are kept and every
 * extension binding is swapped for the items of the new collection. Each extension binding passes
 * its command id to the command as its parameter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls.Tools
{
    public class ExtensionInputBinding : InputBinding 
    {
        public ExtensionInputBinding(ICommand command, InputGesture gesture, string commandId) : base(command, gesture)
        {
            CommandParameter = commandId;
        }
    }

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

        private static void BindingsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast throws when the property is set on something that is not a
            // FrameworkElement.
            var element = (FrameworkElement)sender;
            var value = (ObservableCollection<ExtensionInputBinding>) e.NewValue;
            // Leaving out ExtensionInputBinding instances removes those added by an earlier value,
            // so reassigning never duplicates them.
            var inputBindings = element.InputBindings
                .OfType<InputBinding>()
                .Where(i => !(i is ExtensionInputBinding))
                .ToList();
            element.InputBindings.Clear();
            element.InputBindings.AddRange(inputBindings);
            // A null value just strips the extension bindings. Only setting the property triggers
            // this rebuild; items later added to the same collection are not copied into
            // InputBindings.
            if (value != null)
                element.InputBindings.AddRange(value);
        }
    }
}
