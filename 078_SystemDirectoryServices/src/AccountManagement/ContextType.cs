/*
 * Defines three kinds of context, numbered 0 to 2, that PrincipalContext's constructor accepts.
 */
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2,
    }
}
