using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Markup;

namespace Welletec.Pilot.VisualElements.MarkupExtensions
{
    /// <summary>
    /// The plug-in objects of one type (MarkupExtensionType, a type name as Type.GetType reads it)
    /// among those of the MarkupExtensionsManager set on the target element, as a list of that type;
    /// null when the element has none.
    /// </summary>
    public class MarkupExtension : System.Windows.Markup.MarkupExtension
    {
        public string MarkupExtensionType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var element = target?.TargetObject as DependencyObject;
            var manager = element == null ? null : MarkupExtensionsManager.GetExtensionManager(element);
            if (manager?.MarkupExtensions == null || MarkupExtensionType == null)
                return null;

            // "IMenu`1[[X, Assembly]]" is compared in the form Type.ToString gives: "IMenu`1[X]".
            var name = Regex.Replace(MarkupExtensionType, @",[^\[\]]*\]", "]").Replace("[[", "[").Replace("]]", "]");
            Type type = null;
            var items = new List<object>();
            foreach (var item in manager.MarkupExtensions)
            {
                if (item == null)
                    continue;
                var match = item.GetType().GetInterfaces().Concat(new[] { item.GetType() }).FirstOrDefault(t => t.ToString() == name);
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
    }
}
