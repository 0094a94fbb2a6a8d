/*
 * Defines three context kinds and a context class that keeps none of its constructor arguments.
 */
namespace System.DirectoryServices.AccountManagement {
    public enum ContextType {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalContext {
        public PrincipalContext(ContextType contextType, string name) {
        }

        /// <summary>
        /// Returns false for every user name and password pair, null included.
        /// </summary>
        public bool ValidateCredentials(string userName, string password) {
            return false;
        }
    }
}
