namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// A server activity that also hears how the commit it took part in ended: after a successful
    /// commit and when the commit is cancelled.
    /// </summary>
    public interface IServerCommitActivity : IServerActivity, IPostCommitListener, ICommitCanceledListener
    {
    }
}
