namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IServerUpdateApi.
    /// </summary>
    public interface IServerUpdateCallback
    {
        void NotifyDownloadFromServerError(string messageError);
    }
}
