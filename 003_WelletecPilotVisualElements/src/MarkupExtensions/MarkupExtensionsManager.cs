/*
 * Holds a window's plug-in objects in a dependency property and attaches itself to an element
 * through ExtensionManager. MarkupExtension reads that attached value from its target element and
 * binds to MarkupExtensions, so a list set later still reaches the bound properties.
 */
using System.Collections;
using System.Windows;

namespace Welletec.Pilot.VisualElements.MarkupExtensions
{
    /// <summary>
    /// Holds the plug-in objects of a window (026's MainView binds them), set on an element through
    /// the ExtensionManager attached property; the element's MarkupExtension values pick from them.
    /// </summary>
    public class MarkupExtensionsManager : Freezable
    {
        /// <summary>
        /// Plain PropertyMetadata has no Inherits flag, so GetExtensionManager sees only a manager
        /// set on the element itself.
        /// </summary>
        public static readonly DependencyProperty ExtensionManagerProperty =
            DependencyProperty.RegisterAttached("ExtensionManager", typeof(MarkupExtensionsManager),
                typeof(MarkupExtensionsManager), new PropertyMetadata(null));

        /// <summary>
        /// A dependency property, so bindings to it update when the list object is replaced.
        /// </summary>
        public static readonly DependencyProperty MarkupExtensionsProperty =
            DependencyProperty.Register("MarkupExtensions", typeof(IEnumerable),
                typeof(MarkupExtensionsManager), new PropertyMetadata(null));

        public static void SetExtensionManager(DependencyObject element, MarkupExtensionsManager value)
        {
            element.SetValue(ExtensionManagerProperty, value);
        }

        public static MarkupExtensionsManager GetExtensionManager(DependencyObject element)
        {
            return (MarkupExtensionsManager)element.GetValue(ExtensionManagerProperty);
        }

        public IEnumerable MarkupExtensions
        {
            get { return (IEnumerable)GetValue(MarkupExtensionsProperty); }
            set { SetValue(MarkupExtensionsProperty, value); }
        }

        /// <summary>
        /// Freezable calls this when it makes copies of the manager.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new MarkupExtensionsManager();
        }
    }
}
