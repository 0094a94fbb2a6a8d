namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// Ids of the commands one program sends another over IPC: the client asks its running copy
    /// to show itself; the updater tells its progress window how an installation ended.
    /// </summary>
    public static class IpcCommands
    {
        public const int ActivateApplication = 1;

        public const int Updated = 2;

        public const int UpdateErrorSeeLog = 3;

        public const int ApplicationDeletedAfterUpdate = 4;
    }
}
