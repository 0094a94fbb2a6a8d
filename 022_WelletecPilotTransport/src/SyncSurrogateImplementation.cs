using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Serves to call api methods defined in the synchronous interface.
    /// 
    /// </summary>
    public class SyncSurrogateImplementation : IImplementation
    {
        private const string ASYNC_POSTFIX = "Async";

        /// <summary>
        /// Keyed by name and parameter count, which is all a message carries to tell overloads
        /// apart.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, int>, CachedMethodInfo> _methods = new ConcurrentDictionary<Tuple<string, int>, CachedMethodInfo>();
        private readonly Type _type;

        public SyncSurrogateImplementation(object obj, string asyncInterfaceName)
        {
            Obj = obj;

            // Null when the object does not implement an interface with this name.
            _type = Obj.GetType().GetInterface(asyncInterfaceName);
        }

        /// <summary>
        /// A request for "Get" with 2 parameters resolves to GetAsync with 2 parameters, or with
        /// optional ones after them. No match or several matches throw, and a failed lookup is not
        /// cached.
        /// </summary>
        public CachedMethodInfo GetMethod(string methodName, int paramCount)
        {
            return _methods.GetOrAdd(new Tuple<string, int>(methodName, paramCount), name =>
            {
                var asyncMethodName = methodName + ASYNC_POSTFIX;

                var methods =
                    _type.GetMethods()
                        .Where(m => m.Name == asyncMethodName && m.GetParameters().Length >= paramCount
                            && m.GetParameters().Count(p => !p.IsOptional) <= paramCount)
                        .ToList();
                if (methods.Count > 1)
                    methods = methods.Where(m => m.GetParameters().Length == paramCount).ToList();

                if (methods.Count != 1)
                    throw new InvalidOperationException($"Unable to find appropriate method {asyncMethodName} with {paramCount} parameters in type {_type.Name}. Found {methods.Count} methods with this name");

                return CachedMethodInfo.FromMethod(methods[0]);
            });
        }

        public object Obj { get; }
    }
}
