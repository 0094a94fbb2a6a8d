namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Flags for how a PrincipalContext binds; the values are those of the Windows library.
    /// </summary>
    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        SimpleBind = 2,
        SecureSocketLayer = 4,
        Signing = 8,
        Sealing = 16,
        ServerBind = 32,
    }
}
