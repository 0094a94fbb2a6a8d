/*
 * An exception type for a directory object that could not be found, with no extra data.
 */
namespace System.DirectoryServices.ActiveDirectory
{
    [Serializable]
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException()
        {
        }
    }
}
