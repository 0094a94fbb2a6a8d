namespace Welletec.Pilot.Common
{
    /// <summary>
    /// What the client may do, from least to most; callers compare the values by order.
    /// </summary>
    public enum ClientFeatures
    {
        None,
        TaskManager,
        FreezeAndPublish,
        WebDrive,
        All
    }
}
