/*
 * Selects an item in a Selector by string id through a request object. Each new request passes its
 * Value to the shared ObjectsListSelectionBehavior logic, together with a check that accepts only
 * non-null, non-empty ids.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.Client.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class StringNodesListSelectionBehavior
    {
        public static readonly DependencyProperty ObjectToSelectIdProperty =
            DependencyProperty.RegisterAttached ("ObjectToSelectId", typeof (RequestBase<string>), typeof (StringNodesListSelectionBehavior),
                new PropertyMetadata (null, OnSelectedObjectIdChanged));

        public static void SetObjectToSelectId (
            DependencyObject element, RequestBase<string> value)
        {
            element.SetValue (ObjectToSelectIdProperty, value);
        }

        public static RequestBase<string> GetObjectToSelectId (DependencyObject element)
        {
            return (RequestBase<string>)element.GetValue (ObjectToSelectIdProperty);
        }

        static void OnSelectedObjectIdChanged (DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null request yields a null id, and a sender that is not a Selector is passed on as
            // null. Request equality is per instance, so assigning a new request with the same id
            // still raises this callback.
            var objectId = (e.NewValue as RequestBase<string>)?.Value;
            ObjectsListSelectionBehavior.OnSelectedObjectIdChanged (sender as Selector, objectId, id => !string.IsNullOrEmpty (id));
        }
    }
}
