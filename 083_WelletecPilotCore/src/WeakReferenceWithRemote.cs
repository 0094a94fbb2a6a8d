/*
 * Holds a local target weakly but keeps a remoting transparent proxy by strong reference; Target
 * returns the local object until it is collected, and returns a proxy only while its lifetime
 * lease allows.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Welletec.Pilot.Core
{
    [Serializable]
    public class WeakReferenceWithRemote<T>
        where T : class
    {
        /// <summary>
        /// Exactly one of these two fields is set; a null target goes down the weak branch.
        /// </summary>
        readonly WeakReference _reference;
        readonly T _proxy;

        public WeakReferenceWithRemote(T target)
        {
            if (RemotingServices.IsTransparentProxy(target))
            {
                _proxy = target;
            }
            else
            {
                _reference = new WeakReference(target);
            }
        }

        public T Target
        {
            get
            {
                if (_reference != null)
                {
                    return (T)this._reference.Target;
                }

                // Locking on the proxy serializes lease checks from concurrent callers.
                lock (_proxy)
                {
                    try
                    {
                        var lease = (ILease)RemotingServices.GetLifetimeService(_proxy as MarshalByRefObject);
                        // An object without a lease has no lifetime limit, so the proxy is
                        // returned.
                        if (lease == null)
                        {
                            return _proxy;
                        }
                        if (lease.CurrentState == LeaseState.Active)
                        {
                            return _proxy;
                        }
                        // Any lease state other than Active, including Renewing, counts as
                        // unavailable.
                        return null;
                    }
                    catch (RemotingException)
                    {
                        // A disconnected or unreachable proxy throws RemotingException, which is
                        // reported as null.
                        return null;
                    }
                }
            }
        }
    }
}
