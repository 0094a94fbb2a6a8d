/*
 * XAML behavior that ties a keyboard shortcut to a command for the window hosting its element.
 * When the element loads, it builds a HotKey for that window from Key, Modifiers and IsGlobal, and
 * runs Command with CommandParameter on each press. When the element unloads, it disposes the hot
 * key. Key uses the Windows Forms key enum, while Modifiers uses the WPF one.
 */
using System.Windows;
using System.Windows.Input;
using Keys = System.Windows.Forms.Keys;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.Client.Tools
{
    public class HotKeyFrameworkBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Registered as attached, so SetCommand can store a command on any element; the instance
        /// Command property, however, reads the value stored on the behavior itself, and that is
        /// the value the key handler runs.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(HotKeyFrameworkBehavior));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(HotKeyFrameworkBehavior));

        private HotKey _hotKey;

        public Keys Key { get; set; }
        public ModifierKeys Modifiers { get; set; }
        public bool IsGlobal { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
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
            return element.GetValue(CommandParameterProperty);
        }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += AssociatedObjectOnUnloaded;
        }

        private void AssociatedObjectOnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _hotKey?.Dispose();
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(AssociatedObject);
            // An element not yet placed in a window gets no hot key; a later Loaded event tries
            // again.
            if (window == null)
            {
                return;
            }

            // Each Loaded creates a new HotKey; the previous one is released only by the Unloaded
            // handler.
            _hotKey = new HotKey(Modifiers, Key, window, IsGlobal);
            _hotKey.HotKeyPressed += k => Command.Execute(CommandParameter);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
        }
    }
}
