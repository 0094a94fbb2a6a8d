namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// attempts to figure out the id of a remote database
    /// </summary>
    public interface IRemoteDatabaseIdResolver
    {
        /// <summary>
        /// Start and Stop control resolution; ForceOffline switches to offline mode.
        /// </summary>
        void Start();

        void Stop();

        void ForceOffline();
    }
}
