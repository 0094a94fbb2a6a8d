/*
 * Finds the types that carry a given attribute in an assembly and builds objects by constructor
 * injection. Interface parameters come from an IExportsContainer, and every other parameter type
 * is built by the same method recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Common.Extensions
{
    public static class TypeResolver
    {
        public static IEnumerable<Type> GetTypesWithAttribute(Assembly assembly, Type attributeType)
        {
            var types = GetTypesSafely(assembly);
            // The filter is lazy and runs on enumeration; passing true also counts attributes
            // inherited from base classes.
            return types.Where(type => type.GetCustomAttributes(attributeType, true).Length > 0);
        }

        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            IEnumerable<Type> types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, Types holds null for each failed one, so the
                // loaded types are kept instead of the whole assembly being lost.
                types = ex.Types.Where(x => x != null);
            }
            return types;
        }

        public static object Resolve(Type type, IExportsContainer exportsContainer)
        {
            if (type.IsAbstract) throw new InvalidOperationException("Type " + type.FullName + " is abstract and can not be constructed");

            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructors.Length == 0) throw new InvalidOperationException("Type " + type.Name + " has no public constructors");

            // Takes the constructor with the most parameters; among ties, the last one after the
            // stable sort wins.
            var constructorInfo = constructors.OrderBy(x => x.GetParameters().Length).Last();

            var values = new List<object>();
            foreach (var p in constructorInfo.GetParameters())
            {
                object parameterValue;

                var parameterType = p.ParameterType;
                // Interfaces must come from the container, and a null result throws. Concrete
                // types recurse, so an abstract class or a parameter type with no public
                // constructor, such as int, throws InvalidOperationException.
                if (parameterType.IsInterface)
                {
                    parameterValue = exportsContainer.Resolve(parameterType);

                    if (parameterValue == null)
                        throw new InvalidOperationException(string.Format("Service {0} can not be resolved from IExportsContainer", parameterType.FullName));
                }
                else
                {
                    parameterValue = Resolve(parameterType, exportsContainer);
                }
                values.Add(parameterValue);
            }

            return constructorInfo.Invoke(values.ToArray());
        }
    }
}
