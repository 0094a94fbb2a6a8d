/*
 * Turns calls on an interface T into messages sent through an ICallService. Create builds a
 * DispatchProxy for T and stores the service, and every call then reaches Invoke. Invoke writes
 * the interface and method names, the argument count, the null positions and the non-null
 * arguments into a stream. Flags from CachedMethodInfo set the call options: async methods get the
 * task back, and synchronous ones wait for the result and deserialize it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public class MarshallerProxy<T> : DispatchProxy where T : class
    {
        private ICallService _service;

        public static T Create(ICallService decorated)
        {
            // DispatchProxy.Create alone leaves _service unset, so proxies must come from this
            // method, which fills it in before returning the proxy.
            object proxy = Create<T, MarshallerProxy<T>>();

            ((MarshallerProxy<T>)proxy).SetParameters(decorated);

            return (T)proxy;
        }

        private void SetParameters(ICallService decorated)
        {
            _service = decorated ?? throw new ArgumentNullException(nameof(decorated));
        }

        protected override object Invoke(MethodInfo method, object [] args)
        {
            // These three object members are answered locally by name and are never sent to the
            // service.
            if (method.Name == "GetHashCode") return GetHashCode();

            if (method.Name == "Equals") return Equals(args[0]);

            if (method.Name == "ToString") return ToString();

            try
            {
                var data = new MemoryStreamCallData(SerializeCall(method, args));
                var info = CachedMethodInfo.FromMethod(method);

                if (info.IsAsync)
                {
                    var taskResult = _service.CallAsync(data, info.AllowUnauthorizedCall, info.PreferCompressed, true);
                    if (info.IsAsyncWithResult)
                        return info.DeserializeByReturnType(taskResult);

                    return taskResult;
                }

                // Synchronous methods block until the call ends, and GetResult rethrows a failure
                // directly instead of wrapping it in an AggregateException.
                var rawResult =
                    _service
                        .CallAsync(data, info.AllowUnauthorizedCall, info.PreferCompressed, false)
                        .ConfigureAwait(false)
                        .GetAwaiter().GetResult();

                // An empty response yields null without deserializing anything.
                return rawResult.Length == 0 ? null : info.DeserializeByReturnType(rawResult);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    var edi = ExceptionDispatchInfo.Capture(ex.InnerException);
                    edi.Throw();
                }

                throw;
            }
        }

        private MemoryStream SerializeCall(MethodInfo method, IReadOnlyList<object> args)
        {
            var stream = new MemoryStream();

            var message = new MarshallingMessage
            {
                Interface = method.DeclaringType?.Name,
                Method = method.Name,
                ParamCount = args.Count,
            };

            for (int i = 0; i < args.Count; ++i)
            {
                // For args (5, null, "x"), NullParamIndices is [1] and the stream holds the
                // header, then 5, then "x".
                if (args[i] == null)
                    message.NullParamIndices.Add(i);
            }

            TransportSerializer.Serialize(stream, message);

            foreach (var arg in args)
            {
                if (arg != null)
                    TransportSerializer.Serialize(stream, arg);
            }

            stream.Position = 0;
            return stream;
        }
    }
}
