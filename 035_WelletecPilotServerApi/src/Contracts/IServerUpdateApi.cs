namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Lets a client fetch the update package the server holds for it, in chunks. Failures to find a
    /// package are also reported through IServerUpdateCallback.
    /// </summary>
    public interface IServerUpdateApi
    {
        byte[] UploadUpdatePackageToClient(long pos, int count, string updatePath);
        long GetUpdatePackageSize(string updateFilePath);
        string GetServerVersion();
        string GetPackagePathOnServer(string searchTag, string environment);
        bool CheckUpdateAvailability();
    }
}
