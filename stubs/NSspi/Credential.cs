// Stand-in for NSspi.Credentials.Credential, ServerCurrentCredential and ClientCurrentCredential (the NSspi wrapper over
// Windows SSPI, not served by any registry). There is no SSPI here: a credential only keeps the
// security package name it was asked for and holds no handle to release.
using System;

namespace NSspi.Credentials
{
    public abstract class Credential : IDisposable
    {
        protected Credential(string securityPackage)
        {
            SecurityPackage = securityPackage;
        }

        public string SecurityPackage { get; }

        public void Dispose()
        {
        }
    }

    public class ServerCurrentCredential : Credential
    {
        public ServerCurrentCredential(string package)
            : base(package)
        {
        }
    }

    public class ClientCurrentCredential : Credential
    {
        public ClientCurrentCredential(string package)
            : base(package)
        {
        }
    }
}
