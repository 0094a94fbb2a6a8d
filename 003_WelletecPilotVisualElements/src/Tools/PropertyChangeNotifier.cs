using System;
using System.ComponentModel;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Tells when a dependency property of an element changes; ValueChanged is raised with the
    /// element as sender. The subscription lives as long as the element.
    /// </summary>
    public class PropertyChangeNotifier
    {
        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, propertySource.GetType());
            descriptor.AddValueChanged(propertySource, (sender, e) => ValueChanged?.Invoke(propertySource, e));
        }

        public event EventHandler ValueChanged;
    }
}
