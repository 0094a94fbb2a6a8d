/*
 * Finds and caches the concrete, non-abstract classes in one assembly that implement
 * IAutomationActivity. The assembly is scanned on the first Resolve call. Later calls return the
 * same cached array.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.AutomationScripts
{
    public class AutomationTypesResolver
    {
        private readonly Assembly _assembly;
        private Type[] _types;

        public AutomationTypesResolver(Assembly assembly)
        {
            _assembly = assembly;
        }

        public Type[] Resolve()
        {
            if (_types == null)
            {
                var assemblyTypes = _assembly.GetTypes();
                // Interfaces and abstract bases are excluded, so only types that can be
                // instantiated are returned.
                _types = assemblyTypes.Where(t => t.IsClass && !t.IsAbstract && typeof(IAutomationActivity).IsAssignableFrom(t)).ToArray();
            }

            return _types;
        }
    }
}
