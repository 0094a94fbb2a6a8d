/*
 * Keeps application-wide implicit WPF styles away from FastReport windows. A class handler runs on
 * every Window's Loaded event and picks out windows whose type's assembly name or namespace starts
 * with "FastReport". Into each such window's own resources it adds one empty, sealed style for
 * every element type that has an implicit style in the application resources. Elements in that
 * window find these empty entries before they reach the application's. The set of empty styles is
 * built once, on first use, and shared by all windows. The same file adds a Report subclass that
 * carries named custom parameters and empties them when the report finishes, is cleared or is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FastReport;

namespace Welletec.Pilot.Pilot.FastReports
{
    internal static class FastReportStyleIsolation
    {
        /// <summary>
        /// Set on the first registration call so that later calls return early. Each
        /// RegisterClassHandler call would add one more handler, and OnWindowLoaded would then run
        /// several times per window.
        /// </summary>
        private static bool _registered;

        /// <summary>
        /// Built on first access from the application resources as they are at that moment.
        /// Implicit styles added to the application later are not picked up.
        /// </summary>
        private static readonly Lazy<Dictionary<Type, Style>> _emptyStyles =
            new Lazy<Dictionary<Type, Style>>(BuildEmptyStyles);

        public static void RegisterFastReportWindowStyleIsolation()
        {
            if (_registered) return;
            _registered = true;
            // A class handler fires for the Loaded event of every Window instance in the process,
            // including windows created inside libraries.
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(OnWindowLoaded));
        }

        /// <summary>
        /// A type that already has an entry in the host's resources is skipped, so the host's own
        /// implicit styles win. Calling this again on the same host adds nothing.
        /// </summary>
        public static void ClearInheritedStyles(FrameworkElement host)
        {
            foreach (var pair in _emptyStyles.Value)
            {
                var type = pair.Key;
                    
                if (!IsStyleableElement(type) || host.Resources.Contains(type)) continue;
                host.Resources.Add(type, pair.Value);
            }
        }

        /// <summary>
        /// Only element types are accepted. Implicit styles keyed by any other type get no empty
        /// counterpart.
        /// </summary>
        private static bool IsStyleableElement(Type type)
        {
            return typeof(FrameworkElement).IsAssignableFrom(type)
                   || typeof(FrameworkContentElement).IsAssignableFrom(type);
        }

        /// <summary>
        /// The visited set is shared across the whole recursion. If Application.Current is null,
        /// the result is an empty map and windows receive no entries.
        /// </summary>
        private static Dictionary<Type, Style> BuildEmptyStyles()
        {
            var result = new Dictionary<Type, Style>();
            var visited = new HashSet<ResourceDictionary>();

            CollectImplicitStyles(Application.Current?.Resources, result, visited);
            return result;
        }

        private static void CollectImplicitStyles(ResourceDictionary dictionary,
            Dictionary<Type, Style> target,
            HashSet<ResourceDictionary> visited)
        {
            // HashSet.Add returns false for a dictionary already seen. That ends the recursion
            // when the same merged dictionary appears in several chains or in a cycle.
            if (dictionary == null || !visited.Add(dictionary))
            {
                return;
            }

            foreach (var key in dictionary.Keys)
            {
                // An implicit style is an entry keyed by a Type whose value is a Style. A type met
                // again in a later merged dictionary is skipped, because one empty style per type
                // is enough.
                if (!(key is Type type) || !(dictionary[key] is Style) || target.ContainsKey(type))
                {
                    continue;
                }

                // The style only sets TargetType and has no setters and no BasedOn. Elements using
                // it keep their theme default look, because WPF applies the theme style separately
                // from the Style property.
                var emptyStyle = new Style(type)
                {
                    BasedOn = null
                };
                // Sealing makes the style read-only, so one instance can sit in the resources of
                // many windows at once.
                emptyStyle.Seal();
                target.Add(type, emptyStyle);
            }

            foreach (var merged in dictionary.MergedDictionaries)
            {
                CollectImplicitStyles(merged, target, visited);
            }
        }

        private static void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Window window))
            {
                return;
            }

            if (IsFastReportWindow(window))
            {
                ClearInheritedStyles(window);
            }
        }

        private static bool IsFastReportWindow(Window window)
        {
            var window_type = window.GetType();
            // A null name or namespace becomes an empty string, so StartsWith is never called on
            // null.
            var assemblyName = window_type.Assembly.GetName().Name ?? string.Empty;
            var ns = window_type.Namespace ?? string.Empty;

            // The prefix test is ordinal and case-sensitive. A namespace starting with
            // "FastReport" matches, but one starting with "fastreport" does not.
            return assemblyName.StartsWith("FastReport", StringComparison.Ordinal)
                || ns.StartsWith("FastReport", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// A FastReport report with a concurrent name-to-value bag. Values live for one run: they are
    /// emptied on FinishReport, on Clear and on Dispose.
    /// </summary>
    public class ParameterizableReport : Report, Welletec.Pilot.ReportCommon.Extensions.IParameterizableReport
    {
        public System.Collections.Concurrent.ConcurrentDictionary<string, object> CustomParameters { get; } =
            new System.Collections.Concurrent.ConcurrentDictionary<string, object>();

        public ParameterizableReport()
        {
            FinishReport += OnFinishReport;
        }

        public void SetCustomParameter(string name, object value) => CustomParameters[name] = value;
        /// <summary>
        /// A missing entry and a value of the wrong type both return default(T). For example, with
        /// "x" holding a string, GetCustomParameter&lt;int&gt;("x") returns 0.
        /// </summary>
        public T GetCustomParameter<T>(string name) { TryGetCustomParameter(name, out T value); return value; }
        public bool TryGetCustomParameter<T>(string name, out T value)
        {
            // `val is T` is false for a stored null, so a parameter set to null reads as absent.
            if (CustomParameters.TryGetValue(name, out var val) && val is T tVal) { value = tVal; return true; }
            value = default(T); return false;
        }

        public override void Clear()
        {
            base.Clear();
            ClearCustomParameters();
        }

        public void ClearCustomParameters() => CustomParameters.Clear();

        private void OnFinishReport(object sender, EventArgs e) => ClearCustomParameters();

        public override void Serialize(FastReport.Utils.FRWriter writer)
        {
            base.Serialize(writer);
            // Sets the writer's item name to "Report", the base type's name, in place of this
            // subclass's name.
            writer.ItemName = typeof(Report).Name;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the self-subscription added in the constructor before base disposal
                // runs.
                FinishReport -= OnFinishReport;
                ClearCustomParameters();
            }
            base.Dispose(disposing);
        }
    }
}
