namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext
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
    }
}
