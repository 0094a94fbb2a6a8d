// Stand-in for NSspi.Contexts.ServerContext (the NSspi wrapper over Windows SSPI, not served by
// any registry). Windows SSPI does not exist on this platform, so no client token is ever
// accepted: AcceptToken reports Unsupported, sends nothing back, and no remote identity is known.
using System;
using System.Security.Principal;
using NSspi.Credentials;

namespace NSspi.Contexts
{
    public class ServerContext : IDisposable
    {
        private bool _disposed;

        public ServerContext(Credential cred, ContextAttrib requestedAttribs, bool impersonationSetsThreadPrinciple = false)
        {
            if (cred == null)
                throw new ArgumentNullException(nameof(cred));
        }

        public SecurityStatus AcceptToken(byte[] clientToken, out byte[] nextToken)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ServerContext));

            nextToken = null;
            return SecurityStatus.Unsupported;
        }

        public IIdentity GetRemoteIdentity()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ServerContext));

            return null;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
