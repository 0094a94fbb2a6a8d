// Stand-in for .NET Remoting's lifetime services (System.Runtime.Remoting.RemotingServices,
// RemotingException and System.Runtime.Remoting.Lifetime: ILease, LeaseState;
// .NET Framework only). .NET 10 has no remoting: objects never cross an AppDomain, so there are no
// transparent proxies and no leases; a MarshalByRefObject lives as long as it is referenced.
using System.Runtime.Remoting.Lifetime;

namespace System.Runtime.Remoting
{
    public static class RemotingServices
    {
        // No object is a transparent proxy without remoting.
        public static bool IsTransparentProxy(object proxy)
        {
            return false;
        }

        // No lease: the object has no lifetime limit (what a null InitializeLifetimeService gives).
        public static object GetLifetimeService(MarshalByRefObject obj)
        {
            return null;
        }
    }

    public class RemotingException : SystemException
    {
        public RemotingException()
        {
        }

        public RemotingException(string message) : base(message)
        {
        }

        public RemotingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace System.Runtime.Remoting.Lifetime
{
    public enum LeaseState
    {
        Null = 0,
        Initial = 1,
        Active = 2,
        Renewing = 3,
        Expired = 4
    }

    public interface ILease
    {
        LeaseState CurrentState { get; }
    }
}
