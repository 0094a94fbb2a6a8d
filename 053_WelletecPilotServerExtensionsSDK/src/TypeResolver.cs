/*
 * Reflection helpers that find the types carrying an attribute and construct a type by filling its
 * constructor parameters. Interface parameters are looked up in an IExportsContainer, and other
 * parameter types are built recursively in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public static class TypeResolver
    {
        public static IEnumerable<Type> GetTypesWithAttribute(Assembly assembly, Type attributeType)
        {
            return GetTypesSafely(assembly).Where(type => type.GetCustomAttributes(attributeType, true).Length > 0);
        }
        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still returned, so a
                // partly broken assembly is scanned rather than rejected.
                return e.Types.Where(x => x != null);
            }
        }

        public static object Resolve(Type type, IExportsContainer exportsContainer)
        {
            if (type.IsAbstract)
                throw new InvalidOperationException($"Type {type.FullName} is abstract and can not be constructed");

            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructors.Length == 0)
                throw new InvalidOperationException($"Type {type.Name} has no public constructors");

            // The public constructor with the most parameters is chosen. OrderBy is stable, so
            // among constructors tied on the highest count, the last one in GetConstructors order
            // wins. A type whose only constructor has no parameters gets that one.
            var plugInConstructor = constructors.OrderBy(x => x.GetParameters().Length).Last();

            var serviceInstances = new List<object>();
            foreach (var param in plugInConstructor.GetParameters())
            {
                object serviceInstance;
                var t = param.ParameterType;
                // A missing interface service is an error rather than a null argument.
                if (t.IsInterface)
                {
                   serviceInstance = exportsContainer.Resolve(t);
                    if(serviceInstance == null)
                        throw new InvalidOperationException($"Service {t.FullName} can not be resolved from IExportsContainer");
                }
                else
                    serviceInstance = Resolve(t,exportsContainer);

                serviceInstances.Add(serviceInstance);
            }

            return plugInConstructor.Invoke(serviceInstances.ToArray());
        }
    }
}
