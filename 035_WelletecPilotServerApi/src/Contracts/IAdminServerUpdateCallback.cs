namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Client side of IAdminServerUpdateApi.
    /// </summary>
    public interface IAdminServerUpdateCallback
    {
        void NotifyUploadToServerError(string error);
    }
}
