/*
 * Builds a transparent proxy of type T that forwards every call to an optional Listener. With no
 * listener set, calls do nothing and report null. GetProxy caches one proxy per instance, so a
 * Listener assigned later also receives calls made through that cached proxy. CreateProxy keeps no
 * reference to its NullableProxy.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Welletec.Pilot.Core
{
    public class NullableProxy<T> : RealProxy where T : class
    {
        private T _instance;
        private T _proxy;

        public NullableProxy() : base(typeof(T)) { }

        public static T CreateProxy()
        {
            var np = new NullableProxy<T>();
            var proxy = (T)np.GetTransparentProxy();
            return proxy;
        }

        public T Listener
        {
            get { return _instance; }
            set { _instance = value; }
        }

        public T GetProxy()
        {
            if (_proxy == null)
            {
                _proxy = (T)GetTransparentProxy();
            }

            return _proxy;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage mess = (IMethodCallMessage)msg;
            var method = (MethodInfo)mess.MethodBase;
            try
            {
                if (_instance != null)
                {
                    return new ReturnMessage(method.Invoke(_instance, mess.InArgs), null, 0,
                        mess.LogicalCallContext, mess);
                }

                // With no listener, the call is swallowed and null is returned as the result.
                return new ReturnMessage(null, null, 0, mess.LogicalCallContext, mess);
            }
            catch (Exception e)
            {
                // Reflection wraps a listener's exception in TargetInvocationException, so
                // unwrapping it lets the proxy's caller receive the original exception.
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    return new ReturnMessage(e.InnerException, msg as IMethodCallMessage);
                }

                return new ReturnMessage(e, msg as IMethodCallMessage);
            }
        }
    }
}
