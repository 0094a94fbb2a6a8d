namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// The commands one process sends another over IPC: the client asks its running copy to show
    /// itself; the updater tells its progress window how an installation ended.
    /// </summary>
    public enum IpcCommands
    {
        ActivateApplication,
        Updated,
        UpdateErrorSeeLog,
        ApplicationDeletedAfterUpdate
    }
}
