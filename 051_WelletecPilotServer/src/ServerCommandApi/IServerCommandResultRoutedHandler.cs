namespace Welletec.Pilot.Server.ServerCommandApi
{
    /// <summary>
    /// A command handler that does not answer the caller's result callback itself: it publishes
    /// each result back to the command service, which keeps the caller by request id and passes
    /// the result on.
    /// </summary>
    public interface IServerCommandResultRoutedHandler : IServerCommandHandler
    {
    }
}
