// Stand-in for NSspi.Contexts.ClientContext (the NSspi wrapper over Windows SSPI, not served by
// any registry). Windows SSPI does not exist on this platform, so no Windows sign-in can start:
// Init refuses with NotSupportedException.
using System;
using NSspi.Credentials;

namespace NSspi.Contexts
{
    public class ClientContext : IDisposable
    {
        private bool _disposed;

        public ClientContext(Credential cred, string serverPrinc, ContextAttrib requestedAttribs)
        {
            if (cred == null)
                throw new ArgumentNullException(nameof(cred));
        }

        public SecurityStatus Init(byte[] serverToken, out byte[] outToken)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(ClientContext));

            outToken = null;
            throw new NotSupportedException("Windows sign-in (SSPI) is not available on this platform");
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
