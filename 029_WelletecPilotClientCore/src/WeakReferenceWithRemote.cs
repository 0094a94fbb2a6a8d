/*
 * Holds a local target through a weak reference so it is not kept alive. A remoting transparent
 * proxy is held strongly instead and judged alive by its lease. Target returns null once a local
 * target has been collected or once a proxy's lease is no longer active.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Welletec.Pilot.ClientCore
{
    [Serializable]
    public class WeakReferenceWithRemote<T> where T : class
    {
        private readonly WeakReference _reference;
        private readonly T _proxy;

        public WeakReferenceWithRemote(T target)
        {
            if (RemotingServices.IsTransparentProxy(target))
            {
                _proxy = target;
                return;
            }
            _reference = new WeakReference(target);
        }

        public T Target
        {
            get
            {
                if (_reference != null)
                    return (T) _reference.Target;

                // A null lease counts as alive. A lease in any state other than Active, or a
                // RemotingException while reading the lease, yields null.
                lock (_proxy)
                {
                    try
                    {
                        ILease lease = (ILease)RemotingServices.GetLifetimeService(_proxy as MarshalByRefObject);
                        if (lease == null) return _proxy;
                        if (lease.CurrentState == LeaseState.Active)
                            return _proxy;
                        return default(T);
                    }
                    catch(RemotingException)
                    {
                        return default(T);
                    }
                }
            }
        }
    }
}
