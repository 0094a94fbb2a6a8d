/*
 * Finds the types in an assembly that carry a given attribute, and constructs instances by
 * reflection. Construction picks the public constructor with the most parameters. Interface
 * parameters come from an IServerExportsContainer, and every other parameter type is built
 * recursively by the same rule. An unresolved service, an abstract type or a type with no public
 * constructor throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Server.Extensions
{
    internal static class TypeResolver
    {
        public static IEnumerable<Type> GetTypesWithAttribute(Assembly assembly, Type attributeType)
        {
            // Attributes inherited from base classes also count, because the lookup passes true
            // for inherit.
            return from type in GetTypesSafely(assembly) where type.GetCustomAttributes(attributeType, true).Length != 0 select type;
        }

        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, the ones that did load are still returned, and the
                // failed slots, which are null, are filtered out.
                return ex.Types.Where(x => x != null);
            }
        }

        public static object Resolve(Type type, IServerExportsContainer exportsContainer)
        {
            if (type.IsAbstract)
                throw new InvalidOperationException($"Type {type.FullName} is abstract and can not be constructed");

            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructors.Length == 0)
                throw new InvalidOperationException($"Type {type.Name} has no public constructors");

            // OrderBy is stable, so constructors of equal length keep their GetConstructors order
            // and Last takes the later one.
            var constructor = constructors.OrderBy(x => x.GetParameters().Length).Last();
            var parameters = new List<object>();
            foreach (var constructorParameter in constructor.GetParameters())
            {
                object parameter;
                var parameterType = constructorParameter.ParameterType;
                if (parameterType.IsInterface)
                {
                    parameter = exportsContainer.Resolve(parameterType);
                    if (parameter == null)
                        throw new InvalidOperationException($"Service {parameterType.FullName} can not be resolved from IExportsContainer");
                }
                else
                {
                    // For example, for a constructor (IFoo, Bar), IFoo comes from the container
                    // while Bar is built here through its own widest constructor.
                    parameter = Resolve(parameterType, exportsContainer);
                }

                parameters.Add(parameter);
            }

            return constructor.Invoke(parameters.ToArray());
        }
    }
}
