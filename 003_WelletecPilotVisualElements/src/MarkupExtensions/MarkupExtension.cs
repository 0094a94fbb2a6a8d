using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.MarkupExtensions
{
    /// <summary>
    /// The plug-in objects of one type (MarkupExtensionType, a type name as Type.GetType reads it)
    /// among those of the MarkupExtensionsManager set on the target element, as a list of that type;
    /// null when the element has none. The value follows the manager's list, which the extensions
    /// fill once they are loaded.
    /// </summary>
    public class MarkupExtension : System.Windows.Markup.MarkupExtension
    {
        public string MarkupExtensionType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var element = target?.TargetObject as DependencyObject;
            var manager = element == null ? null : MarkupExtensionsManager.GetExtensionManager(element);
            if (manager == null || MarkupExtensionType == null)
                return null;

            var binding = new Binding(nameof(MarkupExtensionsManager.MarkupExtensions))
            {
                Source = manager,
                Converter = new OfTypeConverter(MarkupExtensionType)
            };
            return binding.ProvideValue(serviceProvider);
        }

        private class OfTypeConverter : IValueConverter
        {
            private readonly string _name;

            public OfTypeConverter(string markupExtensionType)
            {
                // "IMenu`1[[X, Assembly]]" is compared in the form Type.ToString gives: "IMenu`1[X]".
                _name = Regex.Replace(markupExtensionType, @",[^\[\]]*\]", "]").Replace("[[", "[").Replace("]]", "]");
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is IEnumerable extensions))
                    return null;

                Type type = null;
                var items = new List<object>();
                foreach (var item in extensions)
                {
                    if (item == null)
                        continue;
                    var match = item.GetType().GetInterfaces().Concat(new[] { item.GetType() }).FirstOrDefault(t => t.ToString() == _name);
                    if (match == null)
                        continue;
                    type = match;
                    items.Add(item);
                }
                if (type == null)
                    return null;

                var cast = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast)).MakeGenericMethod(type).Invoke(null, new object[] { items });
                return typeof(Enumerable).GetMethod(nameof(Enumerable.ToList)).MakeGenericMethod(type).Invoke(null, new[] { cast });
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
