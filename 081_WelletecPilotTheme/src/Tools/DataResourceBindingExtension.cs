/*
 * Markup extension that gives a target property the current BindingTarget of a BindingResource and
 * keeps it updated afterwards. ProvideValue records the target object and property from the XAML
 * service provider and returns a value. After that, every Changed event of the resource writes the
 * new BindingTarget into the recorded target, converted to the property's type where possible.
 * BindingResource must be set before ProvideValue runs.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Reflection;

namespace Welletec.Pilot.Theme.Tools
{
    public class DataResourceBindingExtension : MarkupExtension
    {
        private object _targetObject;
        private object _targetProperty;
        private BindingResource _bindingResouce;

        public BindingResource BindingResource
        {
            get
            {
                return _bindingResouce;
            }
            set
            {
                // Moves the Changed subscription from the old resource to the new one, so only the
                // current resource drives updates; assigning the same instance again does nothing.
                if (_bindingResouce != value)
                {
                    if (_bindingResouce != null)
                    {
                        _bindingResouce.Changed -= BindingResourceChanged;
                    }

                    _bindingResouce = value;

                    if (_bindingResouce != null)
                    {
                        _bindingResouce.Changed += BindingResourceChanged;
                    }
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            IProvideValueTarget valueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            _targetObject = valueTarget.TargetObject;
            _targetProperty = valueTarget.TargetProperty;

            // While the resource has no value yet, a placeholder is returned instead of null: a
            // new default instance for CLR properties, or the target's current value for
            // dependency properties.
            if (BindingResource.BindingTarget == null && _targetProperty != null)
            {
                PropertyInfo propInfo = _targetProperty as PropertyInfo;
                if (propInfo != null)
                {
                    try
                    {
                        // Needs a public parameterless constructor. On MissingMethodException the
                        // dependency property check cannot match a PropertyInfo target, so the
                        // method falls through to return the still-null BindingTarget.
                        return Activator.CreateInstance(propInfo.PropertyType);
                    }
                    catch (MissingMethodException)
                    {
                    }
                }

                DependencyProperty dependencyProperty = _targetProperty as DependencyProperty;
                if (dependencyProperty != null)
                {
                    return ((DependencyObject)_targetObject).GetValue(dependencyProperty);
                }
            }

            return BindingResource.BindingTarget;
        }

        void BindingResourceChanged(object sender, EventArgs e)
        {
            BindingResource bindingResource = (BindingResource)sender;

            DependencyProperty dependencyProperty = _targetProperty as DependencyProperty;
            if (dependencyProperty != null)
            {
                DependencyObject dependencyObject = (DependencyObject)_targetObject;
                // Conversion goes through System.Convert.ChangeType; for example, the string "5"
                // becomes the int 5 for an int property.
                var convertedValue = Convert(bindingResource.BindingTarget, dependencyProperty.PropertyType);
                dependencyObject.SetValue(dependencyProperty, convertedValue);
            }
            else
            {
                PropertyInfo propertyInfo = _targetProperty as PropertyInfo;
                if (propertyInfo != null)
                {
                    var convertedValue = Convert(bindingResource.BindingTarget, propertyInfo.PropertyType);
                    propertyInfo.SetValue(_targetObject, convertedValue, new object[0]);
                }
            }
        }

        private object Convert(object value, Type toType)
        {
            try
            {
                return System.Convert.ChangeType(value, toType);
            }
            catch (InvalidCastException)
            {
                // Only InvalidCastException falls back to the raw value; other ChangeType
                // failures, such as FormatException, propagate to the caller.
                return value;
            }
        }
    }
}
