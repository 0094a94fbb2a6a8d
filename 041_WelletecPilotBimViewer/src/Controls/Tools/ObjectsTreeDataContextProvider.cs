/*
 * Defines an attached property that lets any element in the tree carry an ObjectsBrowserViewModel,
 * with null as the default. The getter casts the stored value back to that view model type.
 */
using System.Windows;
using Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    class ObjectsTreeDataContextProvider
    {
        /// <summary>
        /// Registered with the provider class as owner. Elements that never had it set read back
        /// null.
        /// </summary>
        public static readonly DependencyProperty DataContextProperty = DependencyProperty
            .RegisterAttached("DataContext", typeof(ObjectsBrowserViewModel), typeof(ObjectsTreeDataContextProvider),
                new PropertyMetadata(null));

        public static void SetDataContext(DependencyObject element, ObjectsBrowserViewModel value)
        {
            element.SetValue(DataContextProperty, value);
        }

        public static ObjectsBrowserViewModel GetDataContext(DependencyObject element)
        {
            return (ObjectsBrowserViewModel)element.GetValue(DataContextProperty);
        }
    }
}
