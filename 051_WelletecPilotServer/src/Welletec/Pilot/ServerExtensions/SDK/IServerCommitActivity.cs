namespace Welletec.Pilot.ServerExtensions.SDK
{
    /// <summary>
    /// A server activity that also wants to hear how the changeset it ran in ends: it is told
    /// after the commit, and when the commit is canceled.
    /// </summary>
    public interface IServerCommitActivity : IServerActivity, IPostCommitListener, ICommitCanceledListener
    {
    }
}
