namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Lets an administrator upload a server update package in chunks and start the update. Errors are
    /// reported through IAdminServerUpdateCallback, not thrown.
    /// </summary>
    public interface IAdminServerUpdateApi
    {
        void UploadUpdatePackageToServer(string updateVersion, byte[] buffer, long pos);
        void StartUpdateServer();
    }
}
