/*
 * Finds part types by attribute and builds them by constructor injection. LoadPlugin in
 * PluginLoaderBase uses the first method to list importer and export types and the second to build
 * each export wrapper, filling interface parameters from IExportsContainer.
 */
namespace Welletec.Pilot.PluginObjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    internal static class TypeResolver
    {
        /// <summary>
        /// Only assemblies already loaded into the current domain are scanned; the namespace test
        /// is a prefix, so sub-namespaces such as ExportObjects are included. Evaluation is lazy
        /// and happens when the caller enumerates.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithAttribute(
            Assembly assembly, Type attributeType)
        {
            // 039 was an assembly of its own. Here its types share Welletec.Pilot.dll with the
            // server's MEF exports (051), and its WPF importers and exports stand in
            // Welletec.Pilot.Desktop: both assemblies are scanned, for 039's namespace only.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a == assembly || a.GetName().Name == "Welletec.Pilot.Desktop").SelectMany(GetTypesSafely)
                .Where(type => type.Namespace != null && type.Namespace.StartsWith("Welletec.Pilot.PluginObjects"))
                .Where(type => type.GetCustomAttributes(attributeType, true).Length > 0);
        }

        /// <summary>
        /// When some types fail to load, returns the ones that did load instead of failing the
        /// whole scan.
        /// </summary>
        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(x => x != null);
            }
        }

        public static object Resolve(Type type, IExportsContainer exportsContainer)
        {
            if (type.IsAbstract)
            {
                throw new InvalidOperationException($"Type {type.FullName} is abstract and can not be constructed");
            }

            var constructors = type
                .GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            if (constructors.Length == 0)
            {
                throw new InvalidOperationException($"Type {type.Name} has no public constructors");
            }

            // Takes the constructor with the most parameters, and among equal counts the one
            // GetConstructors listed last; for AttributeFormatParser that is its single
            // IAttributeFormatParser constructor.
            var constructor = constructors
                .OrderBy(x => x.GetParameters().Length).Last();

            var args = new List<object>();
            var parameters = constructor.GetParameters();

            foreach (var parameterInfo in parameters)
            {
                object arg;
                var parameterType = parameterInfo.ParameterType;
                if (parameterType.IsInterface)
                {
                    arg = exportsContainer.Resolve(parameterType);
                    if (arg == null)
                    {
                        throw new InvalidOperationException(
                            $"Service {parameterType.FullName} can not be resolved from IExportsContainer");
                    }
                }
                else
                {
                    // Concrete parameter types are built recursively by the same rules, so an
                    // abstract or constructorless type there throws.
                    arg = Resolve(parameterType, exportsContainer);
                }

                args.Add(arg);
            }

            return constructor.Invoke(args.ToArray());
        }
    }
}
