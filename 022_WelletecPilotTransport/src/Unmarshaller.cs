/*
 * Server-side dispatch. It reads a MarshallingMessage header and then the argument records from
 * call data. The target object is resolved by interface name and the method by name and argument
 * count. Then the authorization callback runs, the method is invoked, and any Task result is
 * unwrapped. Without input limits the stream is read directly through TransportSerializer. With
 * limits, RpcInputReader over a LimitedReadStream checks header fields, frame sizes and trailing
 * bytes first. Implementations are cached per interface name until Reset removes them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public class Unmarshaller : IUnmarshaller
    {
        /// <summary>
        /// One IImplementation per interface name, created lazily by the factory.
        /// </summary>
        private readonly ConcurrentDictionary<string, IImplementation> _registered = new ConcurrentDictionary<string, IImplementation>();
        private readonly IImplementationFactory _factory;
        private readonly RpcInputLimits _inputLimits;
        private readonly RpcInputReader _inputReader;

        /// <summary>
        /// Without limits, _inputLimits stays null and CallAsync uses the unchecked ReadMessage
        /// path.
        /// </summary>
        public Unmarshaller(IImplementationFactory factory)
        {
            _factory = factory;
        }

        public Unmarshaller(IImplementationFactory factory, RpcInputLimits inputLimits) : this(factory)
        {
            _inputLimits = inputLimits ?? throw new ArgumentNullException(nameof(inputLimits));
            _inputReader = RpcInputReader.For(inputLimits);
        }

        public async Task<object> CallAsync(ICallData data, Func<CachedMethodInfo, Task> authorizeCall)
        {
            if (_inputLimits != null)
                return await CallLimitedAsync(data, authorizeCall);

            var (method, impl, parameters) = ReadMessage(data);
            // Authorization runs after parsing and before invocation, so a throwing or faulted
            // callback stops the call.
            await authorizeCall(method);
            var ret = CallImpl(method, impl, parameters);

            // Async methods are awaited so the caller gets the Task<T> result, or null for a plain
            // Task.
            return method.IsAsync
                ? await method.GetResultAsync((Task)ret)
                : ret;
        }

        private async Task<object> CallLimitedAsync(ICallData data, Func<CachedMethodInfo, Task> authorizeCall)
        {
            using (var stream = new LimitedReadStream(data.GetStream(), _inputLimits.MaxRequestBytes))
            {
                var msg = (MarshallingMessage)_inputReader.Read(stream, typeof(MarshallingMessage), _inputLimits.MaxHeaderBytes);
                // Null indices must be distinct and lie within 0 to ParamCount - 1. Example: with
                // ParamCount 2, [1] passes, while [1,1] and [2] fail.
                if (msg == null || string.IsNullOrEmpty(msg.Interface) || msg.Interface.Length > _inputLimits.MaxNameLength
                    || string.IsNullOrEmpty(msg.Method) || msg.Method.Length > _inputLimits.MaxNameLength
                    || msg.ParamCount < 0 || msg.ParamCount > _inputLimits.MaxParameters
                    || msg.NullParamIndices.Count > msg.ParamCount
                    || msg.NullParamIndices.Any(i => i < 0 || i >= msg.ParamCount)
                    || msg.NullParamIndices.Distinct().Count() != msg.NullParamIndices.Count)
                    throw new InvalidDataException("Invalid RPC header.");

                var impl = GetImplementation(msg.Interface);
                var method = impl.GetMethod(msg.Method, msg.ParamCount);
                var methodParameters = method.Parameters;
                // Rejects a method with more declared parameters than allowed or fewer than sent,
                // or with a required parameter beyond the sent count. Example: (int a, int b = 0)
                // passes with ParamCount 1 and fails with 0.
                if (methodParameters.Count > _inputLimits.MaxParameters || msg.ParamCount > methodParameters.Count || methodParameters.Skip(msg.ParamCount).Any(p => !p.IsOptional))
                    throw new InvalidDataException("Invalid RPC parameter count.");

                // Authorization comes before any argument frame is read, so a refused call never
                // deserializes its parameters.
                await authorizeCall(method);

                var parameters = new object[methodParameters.Count];
                for (var i = 0; i < methodParameters.Count; i++)
                {
                    // Unsent trailing optional parameters get Type.Missing so reflection applies
                    // their defaults. Null positions stay null without consuming a frame.
                    if (i >= msg.ParamCount)
                        parameters[i] = Type.Missing;
                    else if (!msg.NullParamIndices.Contains(i))
                        parameters[i] = _inputReader.Read(stream, methodParameters[i].ParameterTypeForDeserialization, _inputLimits.MaxParameterBytes);
                }
                // The request must end exactly after the last argument frame.
                if (stream.ReadByte() != -1)
                    throw new InvalidDataException("Unexpected RPC trailing data.");

                var ret = CallImpl(method, impl, parameters);
                return method.IsAsync ? await method.GetResultAsync((Task)ret) : ret;
            }
        }

        /// <summary>
        /// Unwraps TargetInvocationException and rethrows the inner exception with its original
        /// stack trace, so callers see the method's own exception type.
        /// </summary>
        private object CallImpl(CachedMethodInfo method, IImplementation impl, object[] parameters)
        {
            try
            {
                return method.Invoke(impl.Obj, parameters);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private (CachedMethodInfo, IImplementation, object[]) ReadMessage(ICallData data)
        {
            using (var stream = data.GetStream())
            {
                var msg = TransportSerializer.Deserialize<MarshallingMessage>(stream);

                var impl = GetImplementation(msg.Interface);
                var method = impl.GetMethod(msg.Method, msg.ParamCount);
                var parameters = method.Parameters;
                // Accepts a count equal to all parameters or to the required ones only. Example:
                // (int a, int b = 0) accepts 2 or 1, yet the loop below still tries to read a
                // record for every declared parameter.
                if (parameters.Count != msg.ParamCount && parameters.Count(p => !p.IsOptional) != msg.ParamCount)
                {
                    throw new InvalidDataException($"Method {msg.Interface}.{msg.Method} received {msg.ParamCount} parameters, but {parameters.Count} required");
                }
                var parameterValues = new object[parameters.Count];
                for (var index = 0; index < parameters.Count; index++)
                {
                    if (!msg.NullParamIndices.Contains(index))
                    {
                        parameterValues[index] = TransportSerializer.Deserialize(stream, parameters[index].ParameterTypeForDeserialization);
                        // An optional parameter that reads back as null becomes Type.Missing, so
                        // its declared default is used.
                        if (parameters[index].IsOptional && parameterValues[index] == null)
                            parameterValues[index] = Type.Missing;
                    }
                }
                return (method, impl, parameterValues);
            }
        }

        private IImplementation GetImplementation(string interfaceName)
        {
            // Under contention the factory may be called more than once for one name, but only one
            // result is stored.
            return _registered.GetOrAdd(interfaceName, name => _factory.GetImplementation(name));
        }

        /// <summary>
        /// Removes the cached implementation, so the next call for that name asks the factory
        /// again.
        /// </summary>
        public void Reset(string interfaceName)
        {
            _registered.TryRemove(interfaceName, out _);
        }
    }

    public class Implementation : IImplementation
    {
        private readonly Type _type;
        public object Obj { get; }
        private readonly ConcurrentDictionary<Tuple<string, int>, CachedMethodInfo> _methods = new ConcurrentDictionary<Tuple<string, int>, CachedMethodInfo>();

        public Implementation(object obj, string interfaceName)
        {
            Obj = obj;
            // Looks up the interface on the object's runtime type by name. GetInterface returns
            // null when no such interface is found.
            _type = Obj.GetType().GetInterface(interfaceName);
        }

        public CachedMethodInfo GetMethod(string methodName, int paramCount)
        {
            // Keeps methods with at least paramCount parameters and at most paramCount required
            // ones, and ties go to an exact count. Example: Foo(a) and Foo(a, b = 0) both match 1,
            // and Foo(a) wins. No match, or several left, throws.
            return _methods.GetOrAdd(Tuple.Create(methodName, paramCount), name =>
            {
                var methods = _type.GetMethods()
                    .Where(m => m.Name == methodName && m.GetParameters().Length >= paramCount
                        && m.GetParameters().Count(p => !p.IsOptional) <= paramCount)
                    .ToList();
                if (methods.Count > 1)
                    methods = methods.Where(m => m.GetParameters().Length == paramCount).ToList();
                if (methods.Count != 1)
                {
                    throw new InvalidOperationException($"Unable to find appropriate method {methodName} with {paramCount} parameters in type {_type.Name}. Found {methods.Count} methods with this name");
                }
                return CachedMethodInfo.FromMethod(methods[0]);
            });
        }
    }
}
