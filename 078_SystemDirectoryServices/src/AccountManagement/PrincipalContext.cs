namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public bool ValidateCredentials(string userName, string password)
        {
            // Always false, so every credential check fails regardless of the user name or
            // password supplied.
            return false;
        }

        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            // Always false like the overload above, so a domain login never succeeds here.
            return false;
        }

        public void Dispose()
        {
        }
    }
}
