/*
 * Wraps an object in a transparent proxy so that each call made through the returned T is logged
 * before and after it runs. Create builds the proxy, and the runtime routes every call to Invoke,
 * which forwards it by reflection to the wrapped instance and turns the result or exception into a
 * return message.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Welletec.Pilot.Core
{
    public class LoggingProxy<T> : RealProxy
    {
        private readonly T _instance;
        /// <summary>
        /// The logger is named after T's short type name, so all proxies for the same T share one
        /// logger.
        /// </summary>
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(T).Name);

        /// <summary>
        /// RealProxy can build a transparent proxy only when T is an interface or a
        /// MarshalByRefObject type.
        /// </summary>
        private LoggingProxy(T instance)
            : base(typeof(T))
        {
            _instance = instance;
        }

        public static T Create(T instance)
        {
            return (T)new LoggingProxy<T>(instance).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var m = (IMethodCallMessage)msg;
            var method = (MethodInfo)m.MethodBase;

            try
            {
                if (m.ArgCount > 0)
                    _logger.DebugFormat("invoke: {0}, {1}", method, string.Join(",", m.Args));
                else
                    _logger.Debug("invoke: " + method);
                
                var result = method.Invoke(_instance, m.InArgs);
                if (result != null)
                    _logger.Debug("result: " + result);
                else
                    _logger.Debug("end: " + method);
                return new ReturnMessage(result, null, 0, m.LogicalCallContext, m);
            }
            catch (Exception exception)
            {
                _logger.Error("Exception: ", exception);
                // Reflection wraps the target's own exception in TargetInvocationException, and
                // unwrapping it lets the caller catch the original exception type.
                if (exception is TargetInvocationException && exception.InnerException != null)
                    return new ReturnMessage(exception.InnerException, msg as IMethodCallMessage);
                else
                    return new ReturnMessage(exception, msg as IMethodCallMessage);
            }
        }
    }
}
