/*
 * A XAML behavior for a Window that creates a HotKey from its Key, Modifiers and IsGlobal settings
 * once the window has loaded. When the key is pressed, it executes Command with CommandParameter.
 * Command and CommandParameter are dependency properties, so they can be bound. Key, Modifiers and
 * IsGlobal are plain properties that are read only when the window loads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;

using Welletec.Pilot.Client.Tools;

using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.Client.Tools
{
    public class HotKeyBehavior : Behavior<Window>
    {
        /// <summary>
        /// These are registered as attached properties, but the behavior also reads and writes them
        /// on itself through GetValue and SetValue; the static accessors set the same properties on
        /// a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(HotKeyBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(Object), typeof(HotKeyBehavior), new PropertyMetadata(null));

        public Keys Key
        {
            get; set;
        }
        public ModifierKeys Modifiers
        {
            get; set;
        }
        public bool IsGlobal
        {
            get; set;
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return (object)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static void SetCommand(FrameworkElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }
        public static ICommand GetCommand(FrameworkElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommandParameter(FrameworkElement element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }
        public static object GetCommandParameter(FrameworkElement element)
        {
            return (object)element.GetValue(CommandParameterProperty);
        }

        protected override void OnAttached()
        {
            // Registration waits for Loaded because WindowInteropHelper yields a real window
            // handle only after the window's source exists.
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            var window = AssociatedObject;
            // No reference to the HotKey is stored here; it stays reachable through its own
            // ComponentDispatcher subscription.
            var hotKey = new HotKey(Modifiers, Key, window, IsGlobal);
            hotKey.HotKeyPressed += (k) =>
            {
                // Command and CommandParameter are read when the key fires rather than at load, so
                // binding changes made later still apply.
                Command.Execute(CommandParameter);
            };
        }

        protected override void OnDetaching()
        {
            // Detaching before Loaded prevents the hot key from being created; a HotKey that
            // already exists is not affected.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }
    }
}
